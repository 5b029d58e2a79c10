/*
 * Builds a new execution item for a task from its template, copying the template's sections and
 * steps and giving each step an action-specific starting record. Handler fills the item's header
 * from the request and target, then walks the template sections in order. GenerateSection creates
 * each section and its steps, and GenerateStep dispatches on the action type to the matching
 * MediatR generate request. The two methods call each other for conditional sections and steps, so
 * nested template branches are built in full up front. Every await runs in sequence, so the output
 * keeps the template's order.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.AssignTag;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Check;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Comment;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.File;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Geolocate;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Inventory;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Photo;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Execution
{
    public static class GenerateExecutionItem
    {
        public class Request : IRequest<TaskExecutionItem>
        {
            public Guid Id { get; set; }
            public Guid CompanyId { get; set; }
            public Guid TaskId { get; set; }
            /// <summary>
            /// The target is passed down through every section and step so Verify actions can read
            /// anchor values from it.
            /// </summary>
            public TaskTargetDetails Target { get; set; }
            public TaskTemplate TaskTemplate { get; set; }
        }

        public class Handler : IRequestHandler<Request, TaskExecutionItem>
        {
            private readonly IMediator _mediator;

            public Handler(IMediator mediator)
            {
                _mediator = mediator;
            }

            public async Task<TaskExecutionItem> Handle(Request request, CancellationToken cancellationToken)
            {
                // Every generated item starts as Outstanding and is stamped with the current local
                // time. The target's fields are copied into a new TaskExecutionTarget instead of
                // keeping the request's target object.
                var executionItem = new TaskExecutionItem
                {
                    Id = request.Id,
                    CompanyId = request.CompanyId,
                    TaskId = request.TaskId,
                    TaskTemplateId = request.TaskTemplate.Id,
                    TaskTemplateName = request.TaskTemplate.Name,
                    TaskStatus = "Outstanding",
                    DateUpdated = DateTimeOffset.Now,
                    TaskTarget = new TaskExecutionTarget
                    {
                        Id = request.Target.Id,
                        Identifier = request.Target.Identifier,
                        Access = request.Target.Access,
                        Type = request.Target.Type
                    }
                };

                foreach (var section in request.TaskTemplate.Sections)
                {
                    //  Move through each section and generate its execution equivalent
                    var executionSection = await GenerateSection(section, request.Target, cancellationToken);

                    //  Add to the execution definition
                    executionItem.Sections.Add(executionSection);
                }

                return executionItem;
            }

            /// <summary>
            /// Serves both top-level sections and the sections inside a step's conditional
            /// branches; it generates each step and appends it in template order.
            /// </summary>
            private async Task<TaskExecutionSection> GenerateSection(TaskTemplateSection section,
                TaskTargetDetails target, CancellationToken cancellationToken)
            {
                var executionSection = new TaskExecutionSection
                {
                    Name = section.Name,
                    Icon = section.Icon,
                    Description = section.Description
                };

                //  Now create all steps
                foreach (var step in section.Steps)
                {
                    var executionStep = await GenerateStep(step, target, cancellationToken);

                    //  Add to the section
                    executionSection.Steps.Add(executionStep);
                }

                return executionSection;
            }

            /// <summary>
            /// Order, ActionType and IsRequired are carried over because the action validators read
            /// IsRequired and Order when checking the completed step.
            /// </summary>
            private async Task<TaskExecutionStep> GenerateStep(TaskTemplateStep step, TaskTargetDetails target,
                CancellationToken cancellationToken)
            {
                var executionStep = new TaskExecutionStep
                {
                    Order = step.Order,
                    ActionType = step.ActionType,
                    IsRequired = step.IsRequired
                };

                // Geolocate and AssignTag are the only actions generated without the step's
                // ActionDefinition, and Verify is the only one that also gets the target. An
                // action type with no case here leaves ExecutionItem unset.
                switch (step.ActionType)
                {
                    case ActionTypeEnum.Geolocate:
                        executionStep.ExecutionItem = await _mediator.Send(
                            new GenerateGeolocateAction.Request(), cancellationToken);
                        break;

                    case ActionTypeEnum.AssignTag:
                        executionStep.ExecutionItem = await _mediator.Send(
                            new GenerateAssignTagAction.Request(), cancellationToken);
                        break;

                    case ActionTypeEnum.Check:
                        executionStep.ExecutionItem = await _mediator.Send(
                            new GenerateCheckAction.Request(step.ActionDefinition), cancellationToken);
                        break;

                    case ActionTypeEnum.Verify:
                        executionStep.ExecutionItem = await _mediator.Send(
                            new GenerateVerifyAction.Request(step.ActionDefinition, target), cancellationToken);
                        break;

                    case ActionTypeEnum.Photo:
                        executionStep.ExecutionItem = await _mediator.Send(
                            new GeneratePhotoAction.Request(step.ActionDefinition), cancellationToken);
                        break;

                    case ActionTypeEnum.File:
                        executionStep.ExecutionItem = await _mediator.Send(
                            new GenerateFileAction.Request(step.ActionDefinition), cancellationToken);
                        break;

                    case ActionTypeEnum.Comment:
                        executionStep.ExecutionItem = await _mediator.Send(
                            new GenerateCommentAction.Request(step.ActionDefinition), cancellationToken);
                        break;

                    case ActionTypeEnum.Inventory:
                        executionStep.ExecutionItem = await _mediator.Send(
                            new GenerateInventoryAction.Request(step.ActionDefinition), cancellationToken);
                        break;
                }

                //  Exceptions
                foreach (var exception in step.Exceptions)
                {
                    // Each exception gets a new Guid every time an item is generated, so two items
                    // built from the same template have different exception ids; all of them start
                    // untriggered.
                    var executionException = new TaskExecutionException
                    {
                        Id = Guid.NewGuid(),
                        Condition = exception.Condition,
                        Description = exception.Description,
                        Name = exception.Name,
                        Severity = exception.Severity,
                        Triggered = false
                    };

                    //  Add to the step
                    executionStep.Exceptions.Add(executionException);
                }

                //  Conditional Sections
                foreach (var conditionalSection in step.ConditionalSections)
                {
                    // Conditional sections recurse through GenerateSection, which calls
                    // GenerateStep for its steps. Branches of any depth in the template are
                    // therefore built now, whether or not their condition is ever met.
                    var executionConditional = new TaskExecutionConditionalSection
                    {
                        Condition = conditionalSection.Condition,
                        Section = await GenerateSection(conditionalSection.Section, target, cancellationToken)
                    };

                    //  Add to the collection
                    executionStep.ConditionalSections.Add(executionConditional);
                }

                //  Conditional Steps
                foreach (var conditionalStep in step.ConditionalSteps)
                {
                    // A conditional step goes through this same method, so it gets its own action
                    // record, exceptions and further conditional branches.
                    var executionConditional = new TaskExecutionConditionalStep
                    {
                        Condition = conditionalStep.Condition,
                        Step = await GenerateStep(conditionalStep.Step, target, cancellationToken)
                    };

                    //  Add to the collection
                    executionStep.ConditionalSteps.Add(executionConditional);
                }

                return executionStep;
            }
        }
    }
}
