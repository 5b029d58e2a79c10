/*
 * Marks a cached execution item as "can not complete" with a reason, then reports it to the server
 * when the device is online. The handler reads the dirty item from the local machine blob cache
 * under a key built from the command's id, and acts only if the item is flagged ready to commit.
 * It sets the status and reason, writes the item back to the cache, updates the task's status and
 * clears the "Last_Task" entry. When connected, it uploads ad hoc tasks, sends the
 * can-not-complete call and a route point, then removes the cached item; when offline, the updated
 * item stays in the cache.
 */
using System;
using Akavache;
using MediatR;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Core.Tasks.Views;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Pelrolia.Field.Core.Execution;

public static class CanNotCompleteExecutionItem
{
    public class Command : IRequest
    {
        public Guid Id { get; set; }
        public string Reason { get; set; }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly ILogger<Handler> _logger;
        private readonly IMediator _mediator;
        private readonly IConnectivityService _connectivityService;

        public Handler(ILogger<Handler> logger, IMediator mediator, IConnectivityService connectivityService)
        {
            _logger = logger;
            _mediator = mediator;
            _connectivityService = connectivityService;
        }

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            #region Update CACHE

            //GET DIRTY EXECUTION ITEM FROM CACHE BY ITEM ID
            var cacheKey = $"Task_Execution_{command.Id}";

            var cache = BlobCache.LocalMachine;

            // Akavache's GetObject raises an error for a missing key rather than returning null,
            // so the item must already have been cached under this key.
            var item = await cache.GetObject<TaskExecutionDirtyItem>(cacheKey);

            //UPDATE THE DIRTY EXECUTION ITEM
            if (item.ReadyToCommit)
            {
                // Both the string and enum forms of the status are set so they agree; an item not
                // ready to commit is left unchanged and nothing is sent.
                item.TaskStatus = TaskItemStatusEnum.CanNotComplete.ToString();
                item.CurrentTaskStatus = TaskItemStatusEnum.CanNotComplete;
                item.TaskReason = command.Reason;

                // The cache is updated before any network call, so the new status and reason are
                // kept even if the device is offline or a later step throws.
                await _mediator.Send(new UpdateDirtyExecutionItemCache.Command(item), cancellationToken);

                // Location is read whether or not the device is online, but it is used only for
                // the route point below.
                var currentLocation = await _mediator.Send(new Core.CurrentLocation.Request(), cancellationToken);
        
                var task = await _mediator.Send(new GetTask.Request(item.TaskId), cancellationToken);
                
                // The local task status changes regardless of connectivity.
                await _mediator.Send(new UpdateTaskStatus.Request(task.Id, TaskItemStatusEnum.CanNotComplete), cancellationToken);
                
                await cache.Invalidate("Last_Task");
                
                #region Invoke API VIA MEDIATR PIPELINE

                // When offline, nothing else happens here, and the item remains cached under
                // cacheKey with its new status.
                if (_connectivityService.IsConnected())
                {
                    _logger.LogInformation($"Execution Action | Can Not Complete Execution Item (Status = 6) | Execution Item {item.Id} - {item.TaskTarget.Identifier}");

                    #region CALL ADHOC API

                    if (task.IsAdhocTask)
                    {
                        await _mediator.Send(new CompleteAdhocTask.Command { Item = item }, cancellationToken);
                    }

                    #endregion

                    // DateCompleted must hold a value here, because reading Value on an empty
                    // nullable throws.
                    await _mediator.Send(new Tasks.FieldTasks.CanNotCompleteTask.Command
                    {
                        Id = item.Id,
                        Reason = command.Reason,
                        ExecutedOn = item.DateCompleted.Value
                    }, cancellationToken);
                    
                    // The route point is stamped with the item's start date, not the current time,
                    // and uses the location read earlier.
                    await _mediator.Send(new AddTaskRoute.Command
                    {
                        TaskId = task.Id,
                        Timestamp = item.StartDate,
                        Latitude = currentLocation.Latitude,
                        Longitude = currentLocation.Longitude
                    }, cancellationToken);

                    _logger.LogInformation("Cache Action | REMOVING ITEM | Execution Item " +
                                           JsonConvert.SerializeObject(item));

                    // The cached item is removed only after every send above has returned; if one
                    // throws, the item stays in the cache.
                    await cache.Invalidate(cacheKey);
                }

                #endregion
            }

            #endregion
        }
    }
}
