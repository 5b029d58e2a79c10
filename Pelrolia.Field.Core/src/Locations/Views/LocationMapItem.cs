/*
 * Map-facing location that adds a computed marker and task and inventory counts. The copy
 * constructor fills the inherited fields from an existing LocationItem. It leaves Marker null and
 * both counts at zero for the caller to set.
 */
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Apis.Locations.Views;
using System.Net.Http.Headers;

namespace Pelrolia.Field.Core.Locations.Views;

public class LocationMapItem : LocationItem
{
    public SpatialCoordinate Marker { get; set; }

    public int TaskCount { get; set; }

    public int InventoryCount { get; set; }

    public LocationMapItem() { }

    public LocationMapItem(LocationItem item)
    {
        Id = item.Id;
        Identifier = item.Identifier;
        LocationType = item.LocationType;
        SpatialData = item.SpatialData;
        Properties = item.Properties;
        Content = item.Content;
    }
}
