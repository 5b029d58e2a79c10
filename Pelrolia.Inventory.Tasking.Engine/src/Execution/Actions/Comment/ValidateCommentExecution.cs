/*
 * Checks a comment step's stored execution JSON and returns any failures as a list. The handler
 * first converts Step.ExecutionItem to a CommentExecution. If that conversion throws, it returns a
 * single failure and runs none of the rules. Otherwise it returns whatever the Validator reports,
 * built for the given section and step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Comment
{
    public static class ValidateCommentExecution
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

        /// <summary>
        /// Messages are formatted once, when the validator is built, so each one carries this
        /// section's name and this step's order.
        /// </summary>
        public class Validator : AbstractValidator<CommentExecution>
        {
            public Validator(TaskExecutionSection section, TaskExecutionStep step)
            {
                // The statement rule applies whether or not the step is required, because the
                // statement comes from the template and not from the user.
                RuleFor(x => x.Statement).NotEmpty()
                    .WithMessage(string.Format("Section {0}, Step {1} (Comment) - statement is missing",
                        section.Name, step.Order));

                // The When condition reads IsRequired from the captured step, not from the record
                // being validated. An optional step therefore accepts an empty comment, while a
                // required one fails on null, empty or whitespace-only text.
                RuleFor(x => x.Comment).NotEmpty().When(x => step.IsRequired)
                    .WithMessage(string.Format("Section {0}, Step {1} (Comment) - comment is missing",
                        section.Name, step.Order));
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var failures = new List<ValidationFailure>();

                var validator = new Validator(request.Section, request.Step);

                CommentExecution execution;

                // Any exception during conversion, such as a value of the wrong JSON type, is
                // caught and reported as data instead of being thrown.
                try
                {
                    execution = request.Step.ExecutionItem.ToObject<CommentExecution>();
                }
                catch (Exception)
                {
                    // The failure uses the step order as its property name and carries the raw
                    // ExecutionItem as the attempted value, so callers can show what was rejected.
                    failures.Add(new ValidationFailure(string.Format("Step {0} - Comment", request.Step.Order), "Execution Result is Invalid", request.Step.ExecutionItem));

                    return failures;
                }

                // An empty Errors list means the comment step passed.
                var result = await validator.ValidateAsync(execution, cancellationToken);

                return result.Errors;
            }
        }
    }
}
