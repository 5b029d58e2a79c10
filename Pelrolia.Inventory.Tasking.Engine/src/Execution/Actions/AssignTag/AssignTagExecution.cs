/*
 * Holds the JSON payload of a tag assignment: a nullable tag id plus latitude and longitude kept
 * as strings, with camelCase property names.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.AssignTag
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class AssignTagExecution
    {
        public Guid? TagId { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
