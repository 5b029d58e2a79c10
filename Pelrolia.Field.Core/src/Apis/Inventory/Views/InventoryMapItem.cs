/*
 * Describes an inventory item with the same properties, names and types as FieldInventoryItem,
 * including coordinates as doubles and a nullable list of InventoryAnchorView values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Inventory.Views;

public class InventoryMapItem
{
    public Guid Id { get; set; }

    public string? Identifier { get; set; }

    public double Longitude { get; set; }

    public double Latitude { get; set; }

    public string? Division { get; set; }

    public string? Area { get; set; }

    public Guid? LocationId { get; set; }

    public DateTimeOffset? EffectiveDate { get; set; }

    public bool IsTagged { get; set; }

    public Guid? TagId { get; set; }

    public bool IsLocked { get; set; }

    public List<InventoryAnchorView>? Anchors { get; set; }
}
