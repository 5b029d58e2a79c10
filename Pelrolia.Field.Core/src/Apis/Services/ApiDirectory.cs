/*
 * Holds the base address of each backend API as a nullable Uri, null until set. This is the kind
 * of Uri that MobileApiFactory.Create takes as a base address.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Services;

public class ApiDirectory : IApiDirectory
{
    public Uri? ProfileApiUrl { get; set; }
    public Uri? InventoryApiUrl { get; set; }
    public Uri? TagApiUrl { get; set; }
    public Uri? AnchorApiUrl { get; set; }
    public Uri? TaskApiUrl { get; set; }
    public Uri? LogApiUrl { get; set; }

    public Uri? PermissionUrl { get; set; }

    public Uri? AreaUrl { get; set; }

    public Uri? DivisionUrl { get; set; }

    public Uri? AccountUrl { get; set; }

    public Uri? ExecutionUrl { get; set; }

    public Uri? LocationsUrl { get; set; }

    public Uri? TemplateUrl { get; set; }
}
