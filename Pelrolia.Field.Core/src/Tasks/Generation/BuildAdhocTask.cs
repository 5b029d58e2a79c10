/*
 * Creates a new ad hoc task for the map and stores it in the local task cache. The handler looks
 * up the template by id, reads the device's current location, builds a TaskMapItem placed there
 * with Outstanding status, sends it to UpdateTaskCache and then returns it.
 */
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Templates;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Core.Tasks.Views;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Core.Tasks.Generation;

public static class BuildAdhocTask
{
    public class Command : IRequest<TaskMapItem>
    {
        public Guid              TemplateId  { get; set; }
        public TaskTargetDetails Target      { get; set; }
        public string?           TaskName    { get; set; }
    }

    public class Handler : IRequestHandler<Command, TaskMapItem>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task<TaskMapItem> Handle(Command command, CancellationToken cancellationToken)
        {
            // GetAdhocTemplate yields null when no template has this id, and template.Name below
            // then throws.
            var template = await _mediator.Send(new GetAdhocTemplate.Request(command.TemplateId), cancellationToken);

            var location = await _mediator.Send(new Core.CurrentLocation.Request(), cancellationToken);

            // Only a null TaskName falls back to the built name; an empty string is kept. Example:
            // Target.Identifier "A12" and template name "Inspection" give "Adhoc - A12 -
            // Inspection".
            var name = command.TaskName ?? $"Adhoc - {command.Target.Identifier} - {template.Name}";

            // Id is a fresh Guid on each call, so sending the same command twice yields two
            // separate tasks.
            var task = new TaskMapItem
            {
                Id          = Guid.NewGuid(),
                IsAdhocTask = true,
                Identifier  = name,
                Title       = name,
                Description = template.Explanation,
                Latitude    = location.Latitude,
                Longitude   = location.Longitude,
                Template    = template.Name,
                Status      = TaskItemStatusEnum.Outstanding,
            };

            await _mediator.Send(new UpdateTaskCache.Request(task), cancellationToken);

            return task;
        }
    }
}
