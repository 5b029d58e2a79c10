/*
 * Describes a named exception by its description, a raw JObject Condition and a Severity from the
 * execution views, which is written as its enum name.
 */
using FluentValidation;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class TaskTemplateExceptionDefinition
    {
        public JObject Condition { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ExecutionExceptionSeverity Severity { get; set; }
    }
}
