/*
 * Fills in the location name on each cached user task. The handler reads the task list stored
 * under the "user-tasks" key of the local machine cache. It asks the mediator for execution items,
 * inventory items and locations. Each task is matched to its execution item by task id, and a name
 * is derived from that item's target. The list is then written back under the same key, so later
 * readers of that key see the names.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public static class PopulateTaskLocations
{
    public class Request : IRequest
    {
        public bool Reset { get; set; }
        public DateTimeOffset? Window { get; set; }
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly IMediator _mediator;
        private readonly IBlobCache _cache;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
            _cache = BlobCache.LocalMachine;
        }

        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            // An absent key yields an empty list, so the loop does nothing and an empty list is
            // stored.
            var tasks = await _cache.GetOrFetchObject<List<TaskMapItem>>("user-tasks",
                                                                         () => Task.FromResult(new List<TaskMapItem>()),
                                                                         null);

            var executionItems = await _mediator.Send(new Execution.GetExecutionItems.Request(), cancellationToken);
            var locationInventory = await _mediator.Send(new Inventory.GetInventoryItems.Request(), cancellationToken);
            var locations = await _mediator.Send(new Locations.GetLocations.Request(), cancellationToken);
            foreach (var task in tasks)
            {
                var executionItem = executionItems.FirstOrDefault(x => x.TaskId == task.Id);
                // A task with no matching execution item keeps whatever LocationName it already
                // had.
                if (executionItem == null) continue;

                // A location target supplies its own Identifier. Any other target is looked up as
                // an inventory item, whose LocationId selects the location. The null-conditional
                // lookups keep a missing item or location from throwing and leave the name null.
                if (executionItem.TaskTarget.Type == Pelrolia.Inventory.Tasking.Engine.Templates.Views.TaskTargetEnum.Location)
                    task.LocationName = executionItem.TaskTarget.Identifier;
                else
                {
                    var item = locationInventory.FirstOrDefault(x => x.Id == executionItem.TaskTarget.Id);
                    var location = locations.FirstOrDefault(x => x.Id == item?.LocationId);
                    task.LocationName = location?.Identifier;
                }
            }
            // The entry expires at request.Window, or 24 hours from now when Window is null.
            await _cache.InsertObject( 
                "user-tasks",
                tasks,
                request.Window ?? DateTimeOffset.Now.AddHours(24));
        }
    }
}
