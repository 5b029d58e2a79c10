/*
 * Checks a file-upload step's stored execution JSON. The handler converts Step.ExecutionItem to a
 * FileActionExecution. If that fails, it returns a single "Execution Result is Invalid" failure
 * and skips the rules. Otherwise the Validator checks two groups of fields. Description and
 * category are checked on every step, while content type, file id and file name are checked only
 * when the step is required.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.File
{
    public static class ValidateFileExecution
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

        public class Validator : AbstractValidator<FileActionExecution>
        {
            public Validator(TaskExecutionSection section, TaskExecutionStep step)
            {
                // Description and category are checked unconditionally, so a record made without
                // them fails even on an optional step where no file was uploaded.
                RuleFor(x => x.Description).NotEmpty()
                    .WithMessage(string.Format(
                        "Section {0}, Step {1} (File Upload) - description is missing, this should have been populated by the template",
                        section.Name, step.Order));

                RuleFor(x => x.Category).NotEmpty()
                    .WithMessage(string.Format(
                        "Section {0}, Step {1} (File Upload) - category is missing, this should have been populated by the template",
                        section.Name, step.Order));

                // The three file fields below share the same condition: IsRequired on the captured
                // step. On an optional step, an upload with none of them set passes. On a required
                // step, each missing one adds its own failure, so an empty record yields three.
                RuleFor(x => x.ContentType).NotEmpty().When(x => step.IsRequired)
                    .WithMessage(string.Format("Section {0}, Step {1} (File Upload) - content type of the file is missing", section.Name, step.Order));

                RuleFor(x => x.FileId).NotEmpty().When(x => step.IsRequired)
                    .WithMessage(string.Format("Section {0}, Step {1} (File Upload) - file is missing", section.Name, step.Order));

                RuleFor(x => x.FileName).NotEmpty().When(x => step.IsRequired)
                    .WithMessage(string.Format("Section {0}, Step {1} (File Upload) - filename is missing", section.Name, step.Order));
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var failures = new List<ValidationFailure>();

                var validator = new Validator(request.Section, request.Step);

                FileActionExecution execution;

                // Catching every exception keeps a malformed ExecutionItem from aborting the
                // caller. The problem comes back as one failure instead.
                try
                {
                    execution = request.Step.ExecutionItem.ToObject<FileActionExecution>();
                }
                catch (Exception)
                {
                    failures.Add(new ValidationFailure(string.Format("Step {0} - File Action", request.Step.Order), "Execution Result is Invalid", request.Step.ExecutionItem));

                    return failures;
                }

                // The validator's Errors list is returned directly. It is empty when every
                // applicable rule passes.
                var result = await validator.ValidateAsync(execution, cancellationToken);

                return result.Errors;
            }
        }
    }
}
