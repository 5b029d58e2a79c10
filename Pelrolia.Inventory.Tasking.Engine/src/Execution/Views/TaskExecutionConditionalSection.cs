/*
 * Ties a nested section to a raw JSON condition; the Triggered flag, not the condition, decides
 * whether the helper walks descend into Section.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TaskExecutionConditionalSection
    {
        public JObject Condition { get; set; }
        public bool Triggered { get; set; }
        public TaskExecutionSection Section { get; set; }
    }
}
