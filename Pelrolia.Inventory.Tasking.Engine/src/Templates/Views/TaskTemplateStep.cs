/*
 * Defines one step: its Order, its action type, the action's settings as untyped JSON, and lists
 * of exceptions and of conditional sections and steps. The validator requires an Order above zero,
 * a set action type, and settings for every type except End.
 */
using System.Collections.Generic;
using FluentValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class TaskTemplateStep
    {
        public int Order { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ActionTypeEnum ActionType { get; set; }
        /// <summary>
        /// Stays a JObject here; handlers such as ValidateVerifyTemplate convert it to the type
        /// that matches ActionType.
        /// </summary>
        public JObject ActionDefinition { get; set; }
        public bool IsRequired { get; set; }
        public List<TaskTemplateExceptionDefinition> Exceptions { get; set; } = new List<TaskTemplateExceptionDefinition>();
        public List<TaskTemplateConditionalSectionDefinition> ConditionalSections { get; set; } = new List<TaskTemplateConditionalSectionDefinition>();
        public List<TaskTemplateConditionalStepDefinition> ConditionalSteps { get; set; } = new List<TaskTemplateConditionalStepDefinition>();
    }

    public class TaskTemplateStepValidator : AbstractValidator<TaskTemplateStep>
    {
        public TaskTemplateStepValidator()
        {
            RuleFor(x => x.Order).GreaterThan(0);
            // For an enum, NotEmpty fails on the default value, the member equal to zero.
            RuleFor(x => x.ActionType).NotEmpty();
            RuleFor(x => x.ActionDefinition).NotEmpty().When(x => x.ActionType != ActionTypeEnum.End);
        }
    }
}
