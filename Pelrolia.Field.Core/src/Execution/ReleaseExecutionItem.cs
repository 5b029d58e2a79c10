/*
 * Releases a cached execution item back to an outstanding, unassigned state. The handler loads the
 * dirty item from the local-machine blob cache and acts only when the item is flagged ready to
 * commit. It resets the task and the item and saves both through mediator requests. It then clears
 * the "Last_Task" entry. Only when connected does it either remove an ad hoc task or send a
 * release request and drop the item's cache entry; offline, the reset item stays cached.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Tasks;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Core.Tasks.Views;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Pelrolia.Field.Core.Execution;

public static class ReleaseExecutionItem
{
    /// <summary>
    /// Carries the execution item's id, which is used both to build the cache key and as the id in
    /// the release request.
    /// </summary>
    public class Command : IRequest
    {
        /// <summary>
        /// Execution Item
        /// </summary>
        public Guid Id { get; set; }
        
        public Command(Guid id)
        {
            Id = id;
        }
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
            // The key is this prefix plus the id, so it must match the key under which the item
            // was cached.
            var cacheName = $"Task_Execution_{command.Id}";
            var cache = BlobCache.LocalMachine;
            
            // load from cache
            var item = await cache.GetObject<TaskExecutionDirtyItem>(cacheName);

            // check if this can be released
            if (item.ReadyToCommit)
            {
                // Reset item
                var task = await _mediator.Send(new GetTask.Request(item.TaskId), cancellationToken);

                // The status is reset on the task and on the item, with the item's string and enum
                // forms kept in step, and the task loses its assignee.
                task.Status = TaskItemStatusEnum.Outstanding;
                item.TaskStatus = TaskItemStatusEnum.Outstanding.ToString();
                item.CurrentTaskStatus = TaskItemStatusEnum.Outstanding;
                task.AssignedTo = null;

                // update cache
                await _mediator.Send(new UpdateTaskCache.Request(task), cancellationToken);

                // Update item
                await _mediator.Send(new UpdateDirtyExecutionItemCache.Command(item), cancellationToken);
       
                // clean - this will allow consumers to respond to this specific event 
                await cache.Invalidate("Last_Task");
                
                // Sync WebConsole (network) using Execution item
                if (_connectivityService.IsConnected())
                {
                    // Logged only on the connected path.
                    _logger.LogInformation($"Execution Action | Releasing Execution Item (Status = 1) | Execution Item {item.Id} - {item.TaskTarget.Identifier}");

                    // Ad hoc tasks are removed rather than released, and this handler leaves their
                    // cache entry in place.
                    if (task.IsAdhocTask)
                    {
                        await _mediator.Send(new RemoveAdhocTask.Command(item), cancellationToken);
                    }
                    else
                    {
                        // Reading DateCompleted.Value requires the item to carry a completion
                        // date; without one this line throws, and the cache entry below is kept.
                        await _mediator.Send(new ReleaseTask.Command
                        {
                            Id = command.Id,
                            ReleasedOn = item.DateCompleted.Value
                        }, cancellationToken);

                        // The cache entry is dropped only after the release request returns, so an
                        // exception from that send leaves the item cached.
                        _logger.LogInformation("Cache Action | REMOVING ITEM | Execution Item " + JsonConvert.SerializeObject(item));
                        
                        // remove from cache
                        await cache.Invalidate(cacheName);
                    }
                }    
            }
        }
    }
}
