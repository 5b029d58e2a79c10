/*
 * Checks a geolocate step's stored execution JSON. The handler converts Step.ExecutionItem to a
 * GeolocateActionExecution. If conversion throws, it returns a single failure without running the
 * rules. Otherwise it returns the Validator's errors for latitude and longitude, and these are
 * enforced only on required steps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Geolocate
{
    public static class ValidateGeolocateExecution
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

        public class Validator : AbstractValidator<GeolocateActionExecution>
        {
            public Validator(TaskExecutionSection section, TaskExecutionStep step)
            {

                // NotEmpty rejects null and, for value types, the default value. Both coordinates
                // are checked only when the captured step is required, so an optional step with
                // the untouched record from GenerateGeolocateAction passes.
                RuleFor(x => x.Latitude).NotEmpty().When(x => step.IsRequired)
                    .WithMessage(string.Format("Section {0}, Step {1} (Geolcate) - Latitude has not been assigned", section.Name, step.Order));

                RuleFor(x => x.Longitude).NotEmpty().When(x => step.IsRequired)
                    .WithMessage(string.Format("Section {0}, Step {1} (Geolocate) - Longitude has not been assigned", section.Name, step.Order));
            }
        }

        public class Handler  : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var failures = new List<ValidationFailure>();

                var validator = new Validator(request.Section, request.Step);

                GeolocateActionExecution execution;

                // A conversion exception turns into one failure whose attempted value is the raw
                // ExecutionItem, and the method returns early so the validator never sees a
                // partial record.
                try
                {
                    execution = request.Step.ExecutionItem.ToObject<GeolocateActionExecution>();
                }
                catch (Exception)
                {
                    failures.Add(new ValidationFailure(string.Format("Step {0} - Geolocate", request.Step.Order), "Template Definition is Invalid", request.Step.ExecutionItem));

                    return failures;
                }

                // If neither coordinate rule fails, the Errors list is empty.
                var result = await validator.ValidateAsync(execution, cancellationToken);

                return result.Errors;
            }
        }
    }
}
