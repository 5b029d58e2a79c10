/*
 * Carries a nullable boolean Answer under camelCase JSON names, so an unset answer stays null
 * instead of false.
 */
using FluentValidation;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Check
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class CheckConditionDefinition
    {
        public bool? Answer { get; set; }
    }
}
