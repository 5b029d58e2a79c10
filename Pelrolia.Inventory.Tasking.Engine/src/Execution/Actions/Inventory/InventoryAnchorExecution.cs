/*
 * One anchor entry of an inventory payload: a non-nullable Guid id, a string value and a required
 * flag, with camelCase JSON names.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Inventory
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class InventoryAnchorExecution
    {
        public Guid Id { get; set; }
        public string Value { get; set; }
        public bool Required { get; set; }
    }
}
