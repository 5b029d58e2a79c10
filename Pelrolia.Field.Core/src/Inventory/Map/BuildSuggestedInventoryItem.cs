/*
 * Turns an InventoryMapItem into a SuggestedMapItem relative to a given position. The distance is
 * measured in kilometres with MAUI's Location.CalculateDistance, and a rounded label is built for
 * display.
 */
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Core.Views;
using Microsoft.Maui.Devices.Sensors;
using System;

namespace Pelrolia.Field.Core.Inventory.Map;

public static class BuildSuggestedInventoryItem
{
    public static SuggestedMapItem<InventoryMapItem> ToSuggestedMapItem(this InventoryMapItem inventoryItem, double latitude, double longitude)
    {
        // Distance is computed twice: once kept raw, and once passed through Math.Round, which
        // rounds halves to even by default. For example, 2.5 km shows "2 KM" and 3.5 km shows "4
        // KM". A null Identifier becomes an empty Name.
        return new SuggestedMapItem<InventoryMapItem>
        {
            Longitude = inventoryItem.Longitude,
            Latitude = inventoryItem.Latitude,
            Id = inventoryItem.Id,
            Name = inventoryItem.Identifier == null ? "" : inventoryItem.Identifier,
            Distance = Microsoft.Maui.Devices.Sensors.Location.CalculateDistance(latitude, longitude, inventoryItem.Latitude, inventoryItem.Longitude, DistanceUnits.Kilometers),
            DisplayDistance = $"{Math.Round(Microsoft.Maui.Devices.Sensors.Location.CalculateDistance(latitude, longitude, inventoryItem.Latitude, inventoryItem.Longitude, DistanceUnits.Kilometers))} KM",
            ItemType = ItemTypeEnum.InventoryItem,
            Item = inventoryItem
        };
    }
}
