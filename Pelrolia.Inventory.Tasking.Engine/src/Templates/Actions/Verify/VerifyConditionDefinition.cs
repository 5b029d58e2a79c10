/*
 * Pairs an Operator string with a Value string under camelCase JSON names; neither is checked
 * here.
 */
using FluentValidation;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class VerifyConditionDefinition
    {
        public string Operator { get; set; }
        public string Value { get; set; }
    }
}
