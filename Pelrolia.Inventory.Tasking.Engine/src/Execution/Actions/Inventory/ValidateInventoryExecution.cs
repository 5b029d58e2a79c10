/*
 * Checks an inventory step's stored execution JSON. The handler converts Step.ExecutionItem to an
 * InventoryActionExecution and returns a single failure if that throws. Otherwise the Validator
 * checks the top-level fields and runs ItemValidator on each anchor. The failures are returned as
 * one list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Inventory
{
    public static class ValidateInventoryExecution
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

        public class Validator : AbstractValidator<InventoryActionExecution>
        {
            public Validator(IMediator mediator, TaskExecutionSection section, TaskExecutionStep step)
            {

                // Identifier, area and division are checked without any IsRequired condition, so
                // even an optional inventory step fails until all three are filled. The empty
                // strings set by GenerateInventoryAction fail here.
                RuleFor(x => x.Identifier).NotEmpty()
                    .WithMessage(string.Format("Section {0}, Step {1} (Inventory) - Identifier is required to be entered",
                        section.Name, step.Order));

                RuleFor(x => x.Area).NotEmpty()
                    .WithMessage(string.Format("Section {0}, Step {1} (Inventory) - Area is required to be entered",
                        section.Name, step.Order));

                RuleFor(x => x.Division).NotEmpty()
                    .WithMessage(string.Format("Section {0}, Step {1} (Inventory) - Division is required to be entered",
                        section.Name, step.Order));

                // RuleForEach applies ItemValidator to every anchor in the list. Each failing
                // anchor adds its own entry, and an empty anchor list adds none.
                RuleForEach(x => x.Anchors).SetValidator(new ItemValidator(mediator,  section, step));
            }
        }

        public class ItemValidator : AbstractValidator<InventoryAnchorExecution>
        {
            public ItemValidator(IMediator mediator, TaskExecutionSection section, TaskExecutionStep step)
            {
                // Unlike the other step rules, this one is controlled by each anchor's own
                // Required flag, not by step.IsRequired. The message is built per item so it can
                // name the anchor id: for example, a required anchor "Serial" with no value gives
                // "... (Inventory) - Serial anchor value is required".
                RuleFor(x => x.Value).NotEmpty().When(x => x.Required)
                    .WithMessage(x => string.Format("Section {0}, Step {1} (Inventory) - {2} anchor value is required",
                        section.Name, step.Order, x.Id));
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            /// <summary>
            /// The mediator arrives through the constructor and is passed into the Validator and
            /// ItemValidator built for each request.
            /// </summary>
            private readonly IMediator _mediator;

            public Handler(IMediator mediator)
            {
                _mediator = mediator;
            }

            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var failures = new List<ValidationFailure>();

                // A new Validator is built per request because its messages and conditions depend
                // on the request's section and step.
                var validator = new Validator(_mediator, request.Section, request.Step);

                InventoryActionExecution execution;

                // Any conversion exception short-circuits validation with a single failure that
                // carries the raw ExecutionItem.
                try
                {
                    execution = request.Step.ExecutionItem.ToObject<InventoryActionExecution>();
                }
                catch (Exception)
                {
                    failures.Add(new ValidationFailure(string.Format("Step {0} - Inventory", request.Step.Order),
                        "Execution Result is Invalid", request.Step.ExecutionItem));

                    return failures;
                }

                // The returned list contains the top-level field failures and any per-anchor
                // failures together.
                var result = await validator.ValidateAsync(execution, cancellationToken);

                return result.Errors;
            }
        }
    }
}
