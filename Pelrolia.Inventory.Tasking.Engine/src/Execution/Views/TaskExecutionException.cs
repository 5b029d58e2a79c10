/*
 * Records one exception on a step: its condition as raw JSON, a Triggered flag that FindExceptions
 * filters on, name, description, severity, mergeable and cleared flags, and a resolution text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TaskExecutionException
    {
        public Guid Id { get; set; }
        public bool Triggered { get; set; }
        public JObject Condition { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Written and read as the enum member name rather than a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ExecutionExceptionSeverity Severity { get; set; }
        public bool IsMergeable { get; set; }
        public bool IsCleared { get; set; }
        public string Resolution { get; set; }
    }
}
