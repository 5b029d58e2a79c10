/*
 * Handles the MediatR request that validates an inventory step's action definition and returns a
 * list of failures. The only check that can fail is whether the step's ActionDefinition converts
 * to an InventoryDefinition. A conversion exception produces one failure holding the raw
 * definition. The Validator declares no rules, so once conversion succeeds the result has no
 * errors.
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


namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Inventory
{
    public static class ValidateInventoryTemplate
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
        /// Takes the same section and step arguments as the other action validators but adds no
        /// rules, so ValidateAsync on it returns an empty error list.
        /// </summary>
        public class Validator : AbstractValidator<InventoryDefinition>
        {
            public Validator(TaskTemplateSection section, TaskTemplateStep step)
            {

            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var errors = new List<ValidationFailure>();
                var validator = new Validator(request.Section, request.Step);

                InventoryDefinition definition;
                try
                {
                    // A null ActionDefinition throws here, and the catch turns that into a
                    // failure as well.
                    definition = request.Step.ActionDefinition.ToObject<InventoryDefinition>();
                }
                catch (Exception)
                {
                    // The attempted value is the raw ActionDefinition, which lets the caller see
                    // the input that failed to convert.
                    errors.Add(new ValidationFailure($"Step {request.Step.Order} - Verify", "Template Definition is Invalid", request.Step.ActionDefinition));
                    return errors;
                }

                var result = await validator.ValidateAsync(definition, cancellationToken);
                // Reached only after a successful conversion; the result is empty because the
                // Validator defines no rules.
                return result.Errors;
            }

        }

    }
}
