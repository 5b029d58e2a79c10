/*
 * Validates a whole task template and throws a FluentValidation ValidationException when anything
 * is wrong, rather than returning failures. The handler walks the template depth first:
 * template-level rules, then each section, then each step in that section. For a step, its own
 * rules come first, then an action-specific check sent through MediatR according to ActionType,
 * then validation of each exception, then recursion into conditional steps and conditional
 * sections. Each level appends its failures to its parent's list, so every problem is gathered and
 * reported together in one exception instead of stopping at the first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using FluentValidation;
using FluentValidation.Results;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Photo;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Inventory;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.File;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Comment;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Check;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify;

namespace Pelrolia.Inventory.Tasking.Engine.Templates
{
    public static class ValidateTemplate
    {
        /// <summary>
        /// Has no response type: success is signalled by Handle completing, and failure by the
        /// thrown ValidationException.
        /// </summary>
        public class Request : IRequest
        {
            public TaskTemplate TaskTemplate { get; set; }
            public Request(TaskTemplate taskTemplate)
            {
                this.TaskTemplate = taskTemplate;
            }
        }
        
        
        public class Handler : IRequestHandler<Request>
        {
            /// <summary>
            /// Created once per handler and reused for every request, unlike the section and step
            /// validators, which are created anew on each call.
            /// </summary>
            private readonly TaskTemplateValidator _validator;
            private readonly IMediator _mediator;

            public Handler(IMediator mediator)
            {
                _mediator = mediator;
                _validator = new TaskTemplateValidator();
            }

            public async Task Handle(Request request, CancellationToken cancellationToken)
            {
                var errors = new List<ValidationFailure>();
                var result = await _validator.ValidateAsync(request.TaskTemplate, cancellationToken);
                errors.AddRange(result.Errors);
                
                // Sections are validated even when template-level rules fail, so a single pass
                // reports as many errors as it can.
                foreach(var section in request.TaskTemplate.Sections)
                {
                    errors.AddRange(await ValidateSection(section, cancellationToken));
                }
                
                // Throws only when at least one failure was gathered, and the exception carries
                // the full list; two template errors plus one step error give a three-item list.
                if(errors.Any())
                {
                    throw new ValidationException("There are errors with the execution item",errors);
                }
            }

            /// <summary>
            /// Also called from ValidateStep for conditional sections, so the two methods are
            /// mutually recursive and the depth follows the template's own nesting.
            /// </summary>
            private async Task<List<ValidationFailure>> ValidateSection(TaskTemplateSection section, CancellationToken cancellationToken)
            {
                var errors = new List<ValidationFailure>();
                var result = await new TaskTemplateSectionValidator().ValidateAsync(section, cancellationToken);
                errors.AddRange(result.Errors);


                // Steps are validated in list order, so their failures appear in the same order as
                // the steps.
                foreach (var step in section.Steps)
                {
                    var stepErrors = await ValidateStep(section, step, cancellationToken);
                    errors.AddRange(stepErrors);
                }
                return errors;
            }

            /// <summary>
            /// Collects failures in this order: the step's own rules, the action-specific check,
            /// each exception, then each conditional step's condition followed by that step, then
            /// each conditional section's condition followed by that section.
            /// </summary>
            private async Task<List<ValidationFailure>> ValidateStep(TaskTemplateSection section, TaskTemplateStep step, CancellationToken cancellationToken)
            {

                var errors = new List<ValidationFailure>();
                var result = await new TaskTemplateStepValidator().ValidateAsync(step, cancellationToken);
                errors.AddRange(result.Errors);

                // An ActionType that matches none of these cases adds no action-specific failures;
                // the step is then checked only by TaskTemplateStepValidator, its exceptions and
                // its conditional branches.
                switch (step.ActionType)
                {
                    case ActionTypeEnum.Verify:
                        errors.AddRange(await _mediator.Send(new ValidateVerifyTemplate.Request(section, step), cancellationToken));
                        break;
                    case ActionTypeEnum.Photo:
                        errors.AddRange(await _mediator.Send(new ValidatePhotoTemplate.Request(section, step), cancellationToken));
                        break;
                    case ActionTypeEnum.File:
                        errors.AddRange(await _mediator.Send(new ValidateFileTemplate.Request(section, step), cancellationToken));
                        break;
                    case ActionTypeEnum.Comment:
                        errors.AddRange(await _mediator.Send(new ValidateCommentTemplate.Request(section, step), cancellationToken));
                        break;
                    case ActionTypeEnum.Check:
                        errors.AddRange(await _mediator.Send(new ValidateCheckTemplate.Request(section, step), cancellationToken));
                        break;
                    case ActionTypeEnum.Inventory:
                        errors.AddRange(await _mediator.Send(new ValidateInventoryTemplate.Request(section, step), cancellationToken));
                        break;
                }

                // Each exception is validated separately, with this step and its section as
                // context.
                foreach (var exception in step.Exceptions)
                {
                    errors.AddRange(await _mediator.Send(new ValidateException.Request(section, step, exception), cancellationToken));
                }

                foreach (var conditionalStep in step.ConditionalSteps)
                {
                    // The condition is sent with the parent step rather than the conditional step,
                    // so the parent step supplies the context.
                    errors.AddRange(await _mediator.Send(new ValidateCondition.Request(section, step, conditionalStep.Condition), cancellationToken));
                    // Recurses with the same section, so a conditional step is reported under the
                    // section that contains its parent.
                    errors.AddRange(await ValidateStep(section, conditionalStep.Step, cancellationToken));
                }

                foreach (var conditionalSection in step.ConditionalSections)
                {
                    errors.AddRange(await _mediator.Send(new ValidateCondition.Request(section, step, conditionalSection.Condition), cancellationToken));
                    // A conditional section is validated in full through ValidateSection,
                    // including its own steps and any further branches those steps hold.
                    errors.AddRange(await ValidateSection(conditionalSection.Section, cancellationToken));
                }

                return errors;
            }

        }
    }
}
