/*
 * Checks a completed verify step and returns its validation failures, or an empty list when it
 * passes. Handler deserializes the step's stored JSON into a VerifyActionExecution and returns a
 * single failure if that fails. Otherwise it runs a Validator built for this section and step. The
 * rules split into two groups: structural checks on adhoc items, which have no AnchorId and must
 * carry their own name and type, and answer checks, which apply only when the step is required.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify
{
    public static class ValidateVerifyExecution
    {
        public class Request : IRequest<List<ValidationFailure>>
        {
            public TaskExecutionSection Section { get; set; }
            public TaskExecutionStep Step { get; set; }

            public Request(TaskExecutionSection section, TaskExecutionStep step)
            {
                Section = section;
                Step = step;
            }
        }

        public class Validator : AbstractValidator<VerifyActionExecution>
        {
            public Validator(IMediator mediator, TaskExecutionSection section, TaskExecutionStep step)
            {
                RuleFor(x => x.Name)
                    .NotEmpty()
                    .When(x => !x.AnchorId.HasValue)
                    .WithMessage(
                        $"Section {section.Name}, Step {step.Order} (Verify) - Adhoc definition needs a name");

                // Only adhoc items, with no AnchorId, must carry their own data type.
                RuleFor(x => x.DataType)
                    .NotEmpty()
                    .When(x => !x.AnchorId.HasValue)
                    .WithMessage(
                        $"Section {section.Name}, Step {step.Order} (Verify) - Adhoc definition needs a data type");

                // The choices check depends only on DataType, so it also applies to anchored items
                // whose definition sets DataType to Choice.
                RuleFor(x => x.Choices)
                    .NotEmpty()
                    .When(x => x.DataType == AnchorTypeEnum.Choice)
                    .WithMessage(
                        $"Section {section.Name}, Step {step.Order} (Verify) - Adhoc definition is a choice data type and there are no choices");

                // On a required step, NotEmpty rejects an unanswered (null) IsVerified; on a bool?
                // it keeps false, so a step marked not verified passes this rule.
                RuleFor(x => x.IsVerified)
                    .NotEmpty()
                    .When(x => step.IsRequired);

                // Example: on a required step with IsVerified false, IsUnknown false and
                // NotApplicable false, an empty UpdatedValue fails. Setting either flag, or
                // IsVerified true, turns the check off. A null IsVerified also skips this rule,
                // because the pattern matches only false; the IsVerified rule above reports that
                // case.
                RuleFor(x => x.UpdatedValue)
                    .NotEmpty()
                    .When(x => step.IsRequired && x.IsVerified is false && !x.IsUnknown && !x.NotApplicable)
                    .WithMessage(
                        $"Section {section.Name}, Step {step.Order} (Verify) - Updated value is required when the data is not verified AND Not unknown or not applicable");
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            /// <summary>
            /// The mediator is used only to pass on to each Validator it builds.
            /// </summary>
            private readonly IMediator _mediator;

            public Handler(IMediator mediator)
            {
                _mediator = mediator;
            }

            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                //  Get the validator
                var validator = new Validator(_mediator, request.Section, request.Step);

                //  Convert the JObject to the right action execution
                VerifyActionExecution execution;
                var failures = new List<ValidationFailure>();

                // A null or unconvertible ExecutionItem is caught and returned as one failure,
                // with the raw item as the attempted value, and the rules are not run.
                try
                {
                    execution = request.Step.ExecutionItem.ToObject<VerifyActionExecution>();
                }
                catch (Exception)
                {
                    failures.Add(new ValidationFailure($"Step {request.Step.Order} - Verify",
                        "Execution Result is Invalid", request.Step.ExecutionItem));
                    return failures;
                }

                var result = await validator.ValidateAsync(execution, cancellationToken);

                //  Return the errors
                return result.Errors;
            }
        }
    }
}
