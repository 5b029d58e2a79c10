/*
 * Pairs a Condition kept as an untyped JObject with a nested TaskTemplateSection; since steps hold
 * these, sections can nest to any depth.
 */
using FluentValidation;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class TaskTemplateConditionalSectionDefinition
    {
        public JObject Condition { get; set; }
        public TaskTemplateSection Section { get; set; }
    }
}
