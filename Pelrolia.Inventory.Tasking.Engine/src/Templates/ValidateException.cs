/*
 * Validates one exception definition attached to a template step and returns its failures through
 * MediatR. The handler first applies the Validator, which requires a non-empty Description and
 * Name. It then sends the exception's Condition as a separate ValidateCondition request through
 * the injected mediator and appends those failures. Field failures therefore come before condition
 * failures in the combined list.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using FluentValidation;

using System.Collections.Generic;
using FluentValidation.Results;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;


namespace Pelrolia.Inventory.Tasking.Engine.Templates
{
    public static class ValidateException
    {
        public class Request : IRequest<List<ValidationFailure>>
        {
            public TaskTemplateSection Section { get; set; }
            public TaskTemplateStep Step { get; set; }
            public TaskTemplateExceptionDefinition Exception { get; set; }

            public Request(TaskTemplateSection section, TaskTemplateStep step, TaskTemplateExceptionDefinition exception)
            {
                this.Section = section;
                this.Step = step;
                this.Exception = exception;
            }
        }


        /// <summary>
        /// Section and step serve only to locate the failure in messages, for example "Section
        /// Intake, Step 5 (Exception) - Name cannot be empty".
        /// </summary>
        public class Validator : AbstractValidator<TaskTemplateExceptionDefinition>
        {
            public Validator(TaskTemplateSection section, TaskTemplateStep step)
            {
                RuleFor(x => x.Description)
                .NotEmpty()
                .WithMessage($"Section {section.Name}, Step {step.Order} (Exception) - Description cannot be empty");

                RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage($"Section {section.Name}, Step {step.Order} (Exception) - Name cannot be empty");
            }
        }


        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            /// <summary>
            /// The injected mediator is used to send the condition validation request.
            /// </summary>
            private readonly IMediator _mediator;
            public Handler(IMediator mediator)
            {
                _mediator = mediator;
            }

            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                var errors = new List<ValidationFailure>();

                var validator = new Validator(request.Section, request.Step);

                // Unlike the action handlers, there is no JSON conversion here: the exception
                // arrives already typed on the request, so its field rules run directly.
                var result = await validator.ValidateAsync(request.Exception, cancellationToken);

                errors.AddRange(result.Errors);

                // Sends the same section and step as context along with the exception's Condition;
                // whatever list ValidateCondition returns is appended after the field failures.
                var conditionResult = await _mediator.Send(new ValidateCondition.Request(request.Section, request.Step, request.Exception.Condition), cancellationToken);

                errors.AddRange(conditionResult);

                return errors;
            }

        }
    }
}
