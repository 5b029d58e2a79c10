/*
 * Fills in display data on a task execution item by walking every section and step, including
 * steps and sections nested under conditions, and asking the mediator for current anchor,
 * inventory, division and area data. Only verify and inventory steps are changed. Each one's JSON
 * payload is read into a typed object, filled, and written back as a new JObject that replaces the
 * old one. The item in the request is changed in place and the same instance is returned, with
 * every lookup awaited one after another.
 */
using Pelrolia.Field.Core.Apis.Anchors.Views;
using Pelrolia.Field.Core.Apis.Areas.ViewModels;
using Pelrolia.Field.Core.Apis.Divisions.ViewModels;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Areas;
using Pelrolia.Field.Core.Divisions;
using Pelrolia.Field.Core.Execution.Actions;
using Pelrolia.Field.Core.Inventory;
using Pelrolia.Field.Core.Locations;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public static class InitializeExecutionItem
{
    /// <summary>
    /// Carries the item to fill; the handler changes this instance's steps directly rather than
    /// building a new item.
    /// </summary>
    public class Request(TaskExecutionItem executionItem) : IRequest<TaskExecutionItem>
    {
        public TaskExecutionItem ExecutionItem { get; set; } = executionItem;
    }

    public class Handler(IMediator mediator) : IRequestHandler<Request, TaskExecutionItem>
    {
        private readonly IMediator _mediator = mediator;

        public async Task<TaskExecutionItem> Handle(Request request, CancellationToken cancellationToken)
        {
            foreach (var section in request.ExecutionItem.Sections)
            {
                // Every section gets the same task target, which verify steps use to look up the
                // current inventory value.
                await InitializeSection(section, request.ExecutionItem.TaskTarget);
            }

            return request.ExecutionItem;
        }

        private async Task InitializeSection(TaskExecutionSection section, TaskExecutionTarget target)
        {
            foreach (var step in section.Steps)
            {
                await InitializeStep(step, target);
            }
        }

        private async Task InitializeStep(TaskExecutionStep step, TaskExecutionTarget target)
        {
            // The two checks are independent, but a step has one action type, so at most one runs;
            // steps of any other type keep their payload as it is.
            if (step.ActionType == ActionTypeEnum.Verify)
                step.ExecutionItem = await InitializeVerifyAction(step, target);
            if (step.ActionType == ActionTypeEnum.Inventory)
                step.ExecutionItem = await InitializeInventoryAction(step, target);

            // Conditional steps and sections are walked recursively after the step itself, so
            // nested content at any depth gets the same treatment.
            foreach (var conditionalStep in step.ConditionalSteps)
            {
                await InitializeStep(conditionalStep.Step, target);
            }
            foreach (var conditionalSection in step.ConditionalSections)
            {
                await InitializeSection(conditionalSection.Section, target);
            }
        }

        private async Task<JObject> InitializeVerifyAction(TaskExecutionStep step, TaskExecutionTarget taskTarget)
        {
            var executionItem = step.ExecutionItem.ToObject<VerifyActionExecution>();

            // Without an anchor id the payload is serialized back unchanged. If the anchor lookup
            // returns null, the null-conditional chain sets type, name, icon and choices all to
            // null.
            if (executionItem.AnchorId != null)
            {
                AnchorView? anchor = await _mediator.Send(new Anchors.GetAnchor.Request(executionItem.AnchorId.Value));

                executionItem.DataType = anchor?.AnchorType;
                executionItem.Name = anchor?.DisplayName;
                executionItem.Icon = anchor?.MobileIconName;
                executionItem.Choices = anchor?.Choices.Select(x => x.Name).ToList();

                // The current value is only filled for inventory targets, taken from the first
                // anchor entry on the inventory item whose anchor id matches.
                if (taskTarget.Type == TaskTargetEnum.Inventory)
                {
                    var inventoryItem = await _mediator.Send(new GetInventoryItem.Request(taskTarget.Id));
                    var inventoryValue = inventoryItem.Anchors.FirstOrDefault(x => x.AnchorId == anchor?.Id);
                    executionItem.CurrentValue = inventoryValue?.Value;
                }
            }

            return JObject.FromObject(executionItem);
        }

        private async Task<JObject> InitializeInventoryAction(TaskExecutionStep step, TaskExecutionTarget taskTarget)
        {
            var executionItem = step.ExecutionItem.ToObject<InitiatedInventoryActionExecution>();
            // Anchors, divisions and areas are fetched in full for each inventory step; divisions
            // and areas are reduced to their names to serve as pick lists.
            var anchors = await _mediator.Send(new Anchors.GetAnchors.Request());
            var divisions = await _mediator.Send(new GetDivisions.Request());
            executionItem.Divisions = divisions.Select(x => x.Name).ToList();
            var areas = await _mediator.Send(new GetAreas.Request());
            executionItem.Areas = areas.Select(x => x.Name).ToList();

            if (taskTarget.Type == TaskTargetEnum.Location)
            {
                var location = await _mediator.Send(new GetLocation.Request(taskTarget.Id));
            }

            // Each anchor entry gets its type, choices, name, parent and icon refreshed from the
            // fetched anchor list; one not listed there (deleted) keeps what it holds.
            foreach (var anchorItem in executionItem.Anchors)
            {
                var anchor = anchors.FirstOrDefault(x => x.Id == anchorItem.Id);
                if (anchor == null) continue;
                anchorItem.AnchorType = anchor.AnchorType;
                anchorItem.Choices = anchor.Choices.Select(x => x.Name).ToList();
                anchorItem.Name = anchor.DisplayName;
                anchorItem.Parent = anchor.Parent;
                anchorItem.Icon = anchor.MobileIconName;
            }

            return JObject.FromObject(executionItem);
        }
    }
}
