/*
 * Checks a file-upload step's action definition, as a MediatR request that yields a list of
 * validation failures. The handler converts the step's ActionDefinition to a FileDefinition, and
 * if the conversion throws it returns one generic failure without running any rules. Otherwise the
 * Validator requires both Description and Category to be non-empty. It reports each missing field
 * separately, with the section name and step order in the message.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using FluentValidation;
using FluentValidation.Results;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.File
{
    public static class ValidateFileTemplate
    {
        public class Request : IRequest<List<ValidationFailure>>
        {
            public TaskTemplateSection Section { get; set; }
            public TaskTemplateStep Step { get; set; }
            public Request(TaskTemplateSection section, TaskTemplateStep step)
            {
                this.Section = section;
                this.Step = step;
            }
        }

        /// <summary>
        /// Both rules run on every validation, so a definition missing both fields produces two
        /// failures, one per field.
        /// </summary>
        public class Validator : AbstractValidator<FileDefinition>
        {
            public Validator(TaskTemplateSection section, TaskTemplateStep step)
            {
                RuleFor(x => x.Description)
                    .NotEmpty()
                    .WithMessage($"Section {section.Name}, Step {step.Order} (File Upload) - Description cannot be empty");

                RuleFor(x => x.Category)
                    .NotEmpty()
                    .WithMessage($"Section {section.Name}, Step {step.Order} (File Upload) - Category cannot be empty");
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var errors = new List<ValidationFailure>();

                var validator = new Validator(request.Section, request.Step);

                FileDefinition definition;
                try
                {
                    // A null ActionDefinition or JSON that does not match FileDefinition
                    // throws and is caught below.
                    definition = request.Step.ActionDefinition.ToObject<FileDefinition>();
                }
                catch (Exception)
                {
                    // A conversion failure yields exactly one failure, which carries the raw
                    // ActionDefinition as the attempted value so the bad input reaches the caller.
                    errors.Add(new ValidationFailure($"Step {request.Step.Order} - Verify", "Template Definition is Invalid", request.Step.ActionDefinition));
                    return errors;
                }

                var result = await validator.ValidateAsync(definition, cancellationToken);

                // An empty list here means the file step passed.
                return result.Errors;
            }

        }

    }
}
