/*
 * Holds a section's name, icon, description and steps. The validator requires a non-empty name and
 * at least one step.
 */
using System.Collections.Generic;
using FluentValidation;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class TaskTemplateSection
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Description { get; set; }
        public List<TaskTemplateStep> Steps { get; set; } = new List<TaskTemplateStep>();
    }

    public class TaskTemplateSectionValidator : AbstractValidator<TaskTemplateSection>
    {
        public TaskTemplateSectionValidator()
        {
            RuleFor(x => x.Name).NotEmpty();
            // Steps starts empty, so a section built in code with no steps fails this rule with
            // its own message.
            RuleFor(x => x.Steps).Must(x => x.Count > 0).WithMessage("Section must have at least one step");
        }
    }
}
