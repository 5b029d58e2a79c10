/*
 * Validates a comment step's action definition through a MediatR request that returns a list of
 * validation failures. The handler parses the step's ActionDefinition into a CommentDefinition,
 * and returns a single failure straight away if that conversion throws. Otherwise it runs the
 * Validator, whose only rule is that Statement is not empty. The section and step are passed in so
 * that failure messages can say where the problem is.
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
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Inventory;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Comment
{
    public static class ValidateCommentTemplate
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
        /// Built per request so the message carries the section name and step order, for example
        /// "Section Intake, Step 2 (Comment) - ...". NotEmpty also rejects null and whitespace-only
        /// statements.
        /// </summary>
        public class Validator : AbstractValidator<CommentDefinition>
        {
            public Validator(TaskTemplateSection section, TaskTemplateStep step)
            {
                RuleFor(x => x.Statement)
                    .NotEmpty()
                    .WithMessage($"Section {section.Name}, Step {step.Order} (Comment) - Comment statement cannot be empty");

            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var errors = new List<ValidationFailure>();

                var validator = new Validator(request.Section, request.Step);

                CommentDefinition definition;
                try
                {
                    // A null definition and a failed conversion both land in the catch below.
                    definition = request.Step.ActionDefinition.ToObject<CommentDefinition>();
                }
                catch (Exception)
                {
                    // The label names the step, and the attempted value holds the raw definition;
                    // returning early avoids validating a definition that was never assigned.
                    errors.Add(new ValidationFailure($"Step {request.Step.Order} (Comment)", "Template Definition is Invalid", request.Step.ActionDefinition));
                    return errors;
                }

                var result = await validator.ValidateAsync(definition, cancellationToken);

                // The validator's error list is returned directly and is empty when the statement
                // is present.
                return result.Errors;
            }

        }

    }
}
