/*
 * Holds an inventory record's identifier, division and area plus its anchor entries, serialized
 * with camelCase names; Anchors has no default and may be null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Inventory
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class InventoryActionExecution
    {
        public string Identifier { get; set; }
        public string Division { get; set; }
        public string Area { get; set; }
        public List<InventoryAnchorExecution> Anchors { get; set; }
    }
}
