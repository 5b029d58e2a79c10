/*
 * Validates a check step's action definition, which holds a question plus the text for its yes and
 * no answers, as a MediatR request that returns a list of failures. The handler first converts the
 * step's JSON ActionDefinition into a CheckDefinition. If that conversion throws, it returns one
 * failure at once. Otherwise it runs the Validator built for this section and step and returns
 * that validator's errors, so an empty list means the definition passed.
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

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Check
{
    public static class ValidateCheckTemplate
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
        /// Built per request because each message embeds the section name and step order; for
        /// section "Intake", step 3, a blank question reads "Section Intake, Step 3 (Question) -
        /// Question cannot be empty".
        /// </summary>
        public class Validator : AbstractValidator<CheckDefinition>
        {
            public Validator(TaskTemplateSection section, TaskTemplateStep step)
            {
                RuleFor(x => x.Question)
                    .NotEmpty()
                    .WithMessage($"Section {section.Name}, Step {step.Order} (Question) - Question cannot be empty");

                RuleFor(x => x.YesText)
                    .NotEmpty()
                    .WithMessage($"Section {section.Name}, Step {step.Order} (Question) - Value for a 'Yes' answer cannot be empty");

                RuleFor(x => x.NoText)
                    .NotEmpty()
                    .WithMessage($"Section {section.Name}, Step {step.Order} (Question) - Value for a 'No' answer cannot be empty");
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var errors = new List<ValidationFailure>();

                var validator = new Validator(request.Section, request.Step);

                CheckDefinition definition;
                try
                {
                    // A null ActionDefinition or JSON that cannot bind to CheckDefinition throws
                    // here, and the catch reports it instead of running the rules.
                    definition = request.Step.ActionDefinition.ToObject<CheckDefinition>();
                }
                catch (Exception)
                {
                    // The failure's property label names the step, and its attempted value is the
                    // raw definition so the caller sees the input that could not be parsed;
                    // returning here skips the rules because there is no object to check.
                    errors.Add(new ValidationFailure($"Step {request.Step.Order} - Question", "Template Definition is Invalid", request.Step.ActionDefinition));
                    return errors;
                }

                var result = await validator.ValidateAsync(definition, cancellationToken);

                // The three rules run independently, so a single definition can produce up to
                // three failures.
                return result.Errors;
            }

        }

    }
}
