/*
 * Data shapes for actions a technician starts during task execution. The photo and file attachment
 * types carry identical members, satisfy IContentItem and serialize with camelCase names through
 * Newtonsoft.Json. The inventory action extends the engine's InventoryActionExecution with
 * division, area and anchor lists.
 */
using Pelrolia.Field.Core.Execution.Content;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Inventory;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Execution.Actions;

[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public class InitiatedPhotoActionExecution : IContentItem
{
    public string Category { get; set; }

    public string Description { get; set; }

    public string FilePath { get; set; }

    public string FileId { get; set; }

    public string FileName { get; set; }

    public string ContentType { get; set; }
}

[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public class InitiatedFileActionExecution : IContentItem
{
    public string Category { get; set; }

    public string Description { get; set; }

    public string FilePath { get; set; }

    public string FileId { get; set; }

    public string FileName { get; set; }

    public string ContentType { get; set; }
}

/// <summary>
/// Anchors is created in the constructor, so items can be added straight away. Divisions and Areas
/// stay null until they are assigned.
/// </summary>
public class InitiatedInventoryActionExecution : InventoryActionExecution
{
    public List<string> Divisions { get; set; }

    public List<string> Areas { get; set; }

    public List<InitializedInventoryAnchorItem> Anchors { get; set; }

    public InitiatedInventoryActionExecution()
    {
        Anchors = new List<InitializedInventoryAnchorItem>();
    }
}

/// <summary>
/// Adds display data to the engine's anchor execution: name, anchor type, selectable choices,
/// parent reference and icon.
/// </summary>
public class InitializedInventoryAnchorItem : InventoryAnchorExecution
{
    public string Name { get; set; }

    public AnchorTypeEnum AnchorType { get; set; }

    public List<string> Choices { get; set; }

    public string Parent { get; set; }

    public string Icon { get; set; }
}
