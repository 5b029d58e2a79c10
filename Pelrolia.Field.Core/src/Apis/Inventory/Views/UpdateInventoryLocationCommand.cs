/*
 * Names an inventory item and its new longitude and latitude, held as strings.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Inventory.Views;

public class UpdateInventoryLocationCommand
{
    public Guid InventoryItemId { get; set; }

    public string? Longitude { get; set; }
    
    public string? Latitude { get; set; }
}
