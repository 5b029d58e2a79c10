/*
 * Checks a Verify step's JSON action definition through MediatR. The Handler turns the step's
 * ActionDefinition into a VerifyDefinition and runs a Validator built for that section and step.
 * If that conversion fails, the Handler returns a single failure instead of throwing. The rules
 * cover only ad hoc definitions, those with no AnchorId.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify
{
    public class ValidateVerifyTemplate
    {
        public class Request : IRequest<List<ValidationFailure>>
        {
            public TaskTemplateSection Section { get; set; }
            public TaskTemplateStep Step { get; set; }

            public Request(TaskTemplateSection section, TaskTemplateStep step)
            {
                Section = section;
                Step = step;
            }
        }

        public class Validator : AbstractValidator<VerifyDefinition>
        {
            public Validator(IMediator mediator, TaskTemplateSection section, TaskTemplateStep step)
            {
                // These rules run only when AnchorId is null, so a definition holding just an
                // AnchorId passes with no name or data type.
                RuleFor(x => x.Name).NotEmpty().When(x => !x.AnchorId.HasValue).WithMessage(string.Format("Section {0}, Step {1} (Verify) - Adhoc definition needs a name", section.Name, step.Order));
                RuleFor(x => x.DataType).NotEmpty().When(x => !x.AnchorId.HasValue).WithMessage(string.Format("Section {0}, Step {1} (Verify) - Adhoc definition needs a data type", section.Name, step.Order));
                // DataType == Choice is false when DataType is null, so a missing type reports
                // only the data-type message and not this one.
                RuleFor(x => x.Choices).NotEmpty().When(x => !x.AnchorId.HasValue && x.DataType == Views.AnchorTypeEnum.Choice).WithMessage(string.Format("Section {0}, Step {1} (Verify) - Adhoc definition is a choice data type and there are no choices", section.Name, step.Order));
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            private readonly IMediator _mediator;

            public Handler(IMediator mediator)
            {
                _mediator = mediator;
            }

            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                VerifyDefinition definition;
                List<ValidationFailure> errors = new List<ValidationFailure>();
                Validator validator = new Validator(_mediator, request.Section, request.Step);

                try
                {
                    // ToObject throws when the JSON can't map to VerifyDefinition, such as text
                    // where Choices expects an array; a null ActionDefinition throws as well and
                    // lands in the same catch.
                    definition = request.Step.ActionDefinition.ToObject<VerifyDefinition>();
                }
                catch(Exception)
                {
                    // The raw JObject becomes the attempted value, and returning here skips every
                    // rule, since no object exists to check.
                    errors.Add(new ValidationFailure(string.Format("Step {0} - Verify", request.Step.Order), "Template Definition is Invalid", request.Step.ActionDefinition));
                    return errors;
                }

                ValidationResult validationResult = await validator.ValidateAsync(definition, cancellationToken);

                return validationResult.Errors;
            }
        }
    }
}
