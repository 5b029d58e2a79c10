/*
 * Starts work on an execution item. It fetches the current location, marks the task as in progress
 * and, unless it is already completed, the item too. It then stores the task as "Last_Task" in the
 * local-machine blob cache. Ad hoc tasks stop there. For other tasks, the item id is added to a
 * cached "start-actions" list before any network call. It is taken off only after the start has
 * been sent and the task's route and position have been reset to the fetched location.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Core.Tasks.Views;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Execution;

public static class StartExecutionItem
{
    /// <summary>
    /// Holds the dirty execution item itself, which the handler changes in place and writes back.
    /// </summary>
    public class Command : IRequest
    {
        public TaskExecutionDirtyItem ExecutionItem { get; set; }

        public Command(TaskExecutionDirtyItem executionItem)
        {
            ExecutionItem = executionItem;
        }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly IMediator _mediator;
        private readonly ILogger<Handler> _logger;
        private readonly IConnectivityService _connectivityService;
        private readonly LocationService _locationService;
        
        public Handler(IMediator mediator, ILogger<Handler> logger, IConnectivityService connectivityService, LocationService locationService)
        {
            _mediator = mediator;
            _logger = logger;
            _connectivityService = connectivityService;
            _locationService = locationService;
        }

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            var cache = BlobCache.LocalMachine;
            var executionItem = command.ExecutionItem;

            // get current location so that it shows up on the map ASAP
            var location = await _mediator.Send(new CurrentLocation.Request(), cancellationToken);
            
            // get task
            var task = await _mediator.Send(new GetTask.Request(executionItem.TaskId), cancellationToken);                 
            
            // set task to start
            await _mediator.Send(new UpdateTaskStatus.Request(task.Id, TaskItemStatusEnum.StartProgress), cancellationToken);

            // set execution item to start, unless it was completed since (a start replayed by sync):
            // then it stays completed, so the sync still sends it
            if (executionItem.CurrentTaskStatus != TaskItemStatusEnum.Completed)
            {
                executionItem.TaskStatus = TaskItemStatusEnum.StartProgress.ToString();
                executionItem.CurrentTaskStatus = TaskItemStatusEnum.StartProgress;
                await _mediator.Send(new UpdateDirtyExecutionItemCache.Command(executionItem), cancellationToken);
            }
 
            // current
            try
            {
                // Only KeyNotFoundException is swallowed here; any other exception from the insert
                // propagates.
                await cache.InsertObject("Last_Task", task);
            }
            catch (KeyNotFoundException e) { }
            
            // Ad hoc tasks skip the pending-start list, the backend call and the route and
            // position updates.
            if (task.IsAdhocTask)
            {
                return;
            }

            // Ids of items whose start has not yet gone through the full connected path; when the
            // key is absent, an empty list is used.
            var startActions = await cache.GetOrCreateObject("start-actions", () => new List<Guid>());

            // The membership check keeps each id once, so repeating a start for the same item adds
            // no duplicate.
            if (!startActions.Contains(executionItem.Id))
            {
                startActions.Add(executionItem.Id);
                // The whole list is written back, because changing the loaded list alone does not
                // change the cached copy.
                await cache.InsertObject("start-actions", startActions);
            }
            
            // WebConsole (network) check
            if (_connectivityService.IsConnected())
            {
                // CALL BACKEND
                _logger.LogInformation(
                    $"Execution Action | Start Execution Item (Status = 4) | Execution Item {executionItem.Id} - {executionItem.TaskTarget.Identifier}");
                // The backend start is sent only when connected.
                await _mediator.Send(new StartTaskProgress.Command(task), cancellationToken);
            }
            else
            {
                _logger.LogInformation(
                    $"## OFFLINE {(task.IsAdhocTask ? "Adhoc" : "")} Cache Action | Start Execution Task | Execution Item {executionItem.Id} - {executionItem.TaskTarget.Identifier}");
                // Returning here leaves the id in "start-actions" and skips the route and position
                // updates.
                return;
            }
            
            // Set Position
            await _mediator.Send(new ClearTaskRoutes.Command(task.Id), cancellationToken);                

            // The routes are cleared first, so the route holds this single point, stamped with the
            // item's start date.
            await _mediator.Send(new AddTaskRoute.Command
            {
                TaskId = task.Id,
                Timestamp = executionItem.StartDate,
                Latitude = location.Latitude,
                Longitude = location.Longitude
            }, cancellationToken);                
            
            // Sets the task's position to the same coordinates as the route point.
            await _mediator.Send(new SetTaskPosition.Command
            {
                TaskId = task.Id,
                Latitude = location.Latitude,
                Longitude = location.Longitude
            }, cancellationToken);      

            // remove from pending start actions
            if (startActions.Contains(executionItem.Id))
            {
                // Removal comes after every send, so if any earlier request throws, the id stays
                // listed.
                startActions.Remove(executionItem.Id);
                await cache.InsertObject("start-actions", startActions);
            }
        }
    }
}
