/*
 * Validates a photo step's action definition and returns any failures as a list through MediatR.
 * The handler deserializes ActionDefinition into a PhotoDefinition. A conversion exception
 * short-circuits with one failure that carries the raw definition. A successfully converted
 * definition is then checked by the Validator, which requires only a non-empty Category, and its
 * errors are returned unchanged.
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


namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Photo
{
    public static class ValidatePhotoTemplate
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
        /// Constructed per request because the message embeds the section name and step order; for
        /// section "Receiving", step 4, a blank category reads "Section Receiving, Step 4 (Photo) -
        /// Category cannot be empty".
        /// </summary>
        public class Validator : AbstractValidator<PhotoDefinition>
        {
            public Validator(TaskTemplateSection section, TaskTemplateStep step)
            {
                RuleFor(x => x.Category).NotEmpty().WithMessage($"Section {section.Name}, Step {step.Order} (Photo) - Category cannot be empty");
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var errors = new List<ValidationFailure>();

                var validator = new Validator(request.Section, request.Step);

                PhotoDefinition definition;
                try
                {
                    // ActionDefinition is expected to hold a JObject. A null value or JSON
                    // that does not map onto PhotoDefinition lands in the catch below.
                    definition = request.Step.ActionDefinition.ToObject<PhotoDefinition>();
                }
                catch (Exception)
                {
                    // Returns immediately so the rules never run against a definition that was
                    // never assigned.
                    errors.Add(new ValidationFailure($"Step {request.Step.Order} - Verify", "Template Definition is Invalid", request.Step.ActionDefinition));
                    return errors;
                }

                var result = await validator.ValidateAsync(definition, cancellationToken);

                // The list is empty when Category is set, which tells the caller the photo step is
                // valid.
                return result.Errors;
            }

        }

    }
}
