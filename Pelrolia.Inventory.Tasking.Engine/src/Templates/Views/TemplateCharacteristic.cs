/*
 * Holds an icon, name and value for a template, written under fixed lower-case JSON names, with a
 * validator requiring all three.
 */
using FluentValidation;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class TemplateCharacteristic
    {
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    public class TemplateCharacteristicValidator : AbstractValidator<TemplateCharacteristic>
    {
        public TemplateCharacteristicValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings, so a blank Icon, Value or
            // Name fails.
            RuleFor(x => x.Icon).NotEmpty();
            RuleFor(x => x.Value).NotEmpty();
            RuleFor(x => x.Name).NotEmpty();
        }
    }
}
