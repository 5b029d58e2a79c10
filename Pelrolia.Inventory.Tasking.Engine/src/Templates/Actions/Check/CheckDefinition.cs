/*
 * Holds a yes/no Question and the labels shown for each answer, read from camelCase JSON keys such
 * as "yesText".
 */
using FluentValidation;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Check
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class CheckDefinition
    {
        public string NoText { get; set; }
        public string YesText { get; set; }
        public string Question { get; set; }
    }
}
