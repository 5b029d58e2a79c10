/*
 * Holds one settable base URI per backend service; handlers pass one, such as AnchorApiUrl or
 * AreaUrl, to IMobileApiFactory.Create together with the session token.
 */
using Microsoft.Maui.ApplicationModel;

namespace Pelrolia.Field.Core.Apis.Services
{
    public interface IApiDirectory
    {
        Uri ProfileApiUrl { get; set; }
        Uri InventoryApiUrl { get; set; }
        Uri TagApiUrl { get; set; }
        Uri AnchorApiUrl { get; set; }
        Uri TaskApiUrl { get; set; }
        Uri LogApiUrl { get; set; }
        Uri PermissionUrl { get; set; }
        Uri AreaUrl {get; set; }
        Uri DivisionUrl { get; set; }
        Uri AccountUrl { get; set; }
        Uri ExecutionUrl { get; set; }
        Uri LocationsUrl { get; set; }
        Uri TemplateUrl { get; set; }
    }
}
