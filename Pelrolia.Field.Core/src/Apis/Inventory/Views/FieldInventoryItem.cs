/*
 * Defines the inventory shapes used by the field app. The main item carries an identifier,
 * longitude and latitude as doubles, division, area, location id, effective date, tag and lock
 * state, and a nullable list of anchor values. Three smaller views describe one anchor value, one
 * piece of uploaded content and one comment. InventoryMapItem reuses the same anchor value view.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Inventory.Views;

public class FieldInventoryItem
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


/// <summary>
/// Holds one anchor's value on an item, with its order, icon name and separate flags for list and
/// card display.
/// </summary>
public class InventoryAnchorView
{
    public Guid Id { get; set; }
    public Guid AnchorId { get; set; }
    public string? DisplayName { get; set; }
    public int Order { get; set; }
    public string? MobileIconName { get; set; }
    public bool DisplayListItem { get; set; }
    public bool DisplayCardItem { get; set; }
    public string? Value { get; set; }
    public Pelrolia.Inventory.Tasking.Engine.Templates.Views.AnchorTypeEnum AnchorType { get; set; }
}

/// <summary>
/// Records one uploaded file by name, with upload time, uploader id and an integer image type.
/// </summary>
public class InventoryItemContentView
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public DateTimeOffset UploadedOn { get; set; }
    public Guid UploadedBy { get; set; }
    public int ImageType { get; set; }
}

public class InventoryItemCommentView
{
    public Guid Id { get; set; }
    public string? Comment { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public string? CreatedBy { get; set; }
}
