/*
 * Checks a completed photo step and returns its validation failures, or an empty list when the
 * step passes. Handler converts the step's stored JSON into a PhotoActionExecution, builds a
 * Validator for that section and step, and runs it. If the conversion fails, Handler returns one
 * failure and skips the rules. The validator is built per step because its messages name the
 * section and step order, and three of its rules depend on whether the step is required.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Photo
{
    public static class ValidatePhotoExecution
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

        public class Validator : AbstractValidator<PhotoActionExecution>
        {
            public Validator(TaskExecutionSection section, TaskExecutionStep step)
            {
                // Category is checked on every step, required or not, since GeneratePhotoAction
                // copies it from the definition when the step is generated.
                RuleFor(x => x.Category)
                    .NotEmpty()
                    .WithMessage($"Section {section.Name}, Step {step.Order} (Photo Upload) - category is missing, this should have been populated by the template");

                // The file fields are checked only on required steps, so an optional step with no
                // photo passes here as long as Category is set.
                RuleFor(x => x.ContentType)
                    .NotEmpty()
                    .When(x=> step.IsRequired)
                    .WithMessage($"Section {section.Name}, Step {step.Order} (Photo Upload) - photo's content type of the file is missing");

                RuleFor(x => x.FileId)
                    .NotEmpty()
                    .When(x => step.IsRequired)
                    .WithMessage($"Section {section.Name}, Step {step.Order} (Photo Upload) - photo is missing");

                RuleFor(x => x.FileName)
                    .NotEmpty()
                    .When(x=> step.IsRequired)
                    .WithMessage(
                        $"Section {section.Name}, Step {step.Order} (Photo Upload) - photo's filename is missing");
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                //  Get the validator
                var validator = new Validator(request.Section, request.Step);

                //  Convert the JObject to the right action execution
                PhotoActionExecution execution;
                var failures = new List<ValidationFailure>();

                // A null or unconvertible ExecutionItem ends up in the catch and yields a single
                // failure that carries the raw item as the attempted value; none of the rules run.
                try
                {
                    execution = request.Step.ExecutionItem.ToObject<PhotoActionExecution>();
                }
                catch (Exception)
                {
                    failures.Add(new ValidationFailure($"Step {request.Step.Order} - Photo Upload Action",
                        "Execution Result is Invalid", request.Step.ExecutionItem));
                    return failures;
                }

                // The Errors list comes back as is, so an empty list means the photo step is
                // valid.
                var result = await validator.ValidateAsync(execution, cancellationToken);

                //  Return the errors
                return result.Errors;
            }
        }
    }
}
