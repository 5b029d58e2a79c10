/*
 * Has the same shape for a single nested step: the walks recurse into Step only when Triggered is
 * true, and Condition is stored unevaluated.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TaskExecutionConditionalStep
    {
        public JObject Condition { get; set; }
        public bool Triggered { get; set; }
        public TaskExecutionStep Step { get; set; }
    }
}
