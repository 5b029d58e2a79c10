/*
 * Describes an area with its division, item count and a flag marking it selected.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Areas.ViewModels;

public class AreaView
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public string? Division { get; set; }

    public int ItemCount { get; set; }

    public bool IsSelected { get; set; }
}
