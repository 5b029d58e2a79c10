/*
 * Pairs an untyped JObject Condition with a TaskTemplateStep; since steps hold ConditionalSteps,
 * steps can nest to any depth.
 */
using FluentValidation;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class TaskTemplateConditionalStepDefinition
    {
        public JObject Condition { get; set; }
        public TaskTemplateStep Step { get; set; }
    }
}
