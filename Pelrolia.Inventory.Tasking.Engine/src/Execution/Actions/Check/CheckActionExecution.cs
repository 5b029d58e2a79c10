/*
 * Holds a yes/no question, the text for each answer and a nullable Answer that keeps null apart
 * from false, serialized with camelCase names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Check
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CheckActionExecution
    {
        public string Question { get; set; }
        public string NoText { get; set; }
        public string YesText { get; set; }
        public bool? Answer { get; set; }
    }
}
