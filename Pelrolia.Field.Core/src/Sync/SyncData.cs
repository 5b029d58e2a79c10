/*
 * Pushes locally queued field work to the server when the device is online, in a fixed order:
 * start actions, execution items, task positions, route clears, route additions, then a log file
 * upload. Each stage reads its queue from the Akavache LocalMachine cache and sends one MediatR
 * command per item. A failing item is logged and skipped, so later items still run. For the
 * position and route queues, only items sent without error are removed from the cache. IsSyncing
 * on the connectivity service is set for the run and cleared at the end.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Logs;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Sync;

public static class SyncData
{
    public class Request : IRequest
    {
    };

    public class Handler(IMediator mediator, IConnectivityService connectivityService, ILogger<Handler> logger)
        : IRequestHandler<Request>
    {
        private readonly IMediator _mediator = mediator;
        private readonly IConnectivityService _connectivityService = connectivityService;
        private readonly ILogger<Handler> _logger = logger;

        /// <summary>
        /// Returns at once when offline, leaving IsSyncing untouched and every queue in the cache
        /// as it was.
        /// </summary>
        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            // Do not run sync unless connected to internet
            if (!_connectivityService.IsConnected())
                return;
            
            // Set indicator that sync is underway
            _connectivityService.IsSyncing = true;

            var cache = BlobCache.LocalMachine;

            try
            {
                #region Start Actions

                // All dirty execution items are loaded once and used by both the start-action
                // stage and the execution stage.
                var runnableExecutions = await cache.GetAllObjects<TaskExecutionDirtyItem>();
                
                // The start-actions queue holds execution ids. GetOrCreateObject stores an empty
                // list when the key is absent, and the loop then does nothing.
                var startActions = await cache.GetOrCreateObject("start-actions", () => new List<Guid>());

                var order = 1;
                foreach (var action in startActions)
                    try
                    {
                        // A queued id with no matching dirty item gives null here and is reported
                        // through the exception below, so it does not stop the loop.
                        var task = runnableExecutions.FirstOrDefault(x => x.Id == action);
                        
                        // Connectivity is checked for each item, so if the device goes offline
                        // partway through the loop, every remaining item throws, is logged and is
                        // skipped.
                        if (!_connectivityService.IsConnected())
                            throw new Exception("Offline, cannot sync");

                        if (task == null)
                            throw new Exception($"Cannot find execution item with id {action}");
                        
                        _logger.LogInformation(
                            $"SYNC ACTION | Syncing {order} of {startActions.Count()} Start Actions | {task.Id} - {task.TaskTarget.Identifier} - {task.TaskTemplateName}");
                        _connectivityService.UpdateSync(
                            $"Syncing {order} of {startActions.Count()} Task Actions");
                        await _mediator.Send(new StartExecutionItem.Command(task), cancellationToken);

                        order++;
                    }
                    catch (Exception e)
                    {
                        // The catch wraps a single item, so any exception, including cancellation,
                        // ends only that item and the loop moves on to the next.
                        _logger.LogError(e, $"Cannot start task: {action}");
                    }

                #endregion

                #region Task Execution

                order = 1;
                // Every dirty item is synced by id, including those just started above.
                foreach (var executionTask in runnableExecutions)
                    try
                    {
                        if (!_connectivityService.IsConnected())
                            throw new Exception("Offline, cannot sync");

                        _logger.LogInformation(
                            $"SYNC ACTION | Syncing {order} of {runnableExecutions.Count()} Execution Tasks | {executionTask.Id} - {executionTask.TaskTarget.Identifier} - {executionTask.TaskTemplateName}");
                        _connectivityService.UpdateSync(
                            $"Syncing {order} of {runnableExecutions.Count()} Tasks - {executionTask.TaskTarget.Identifier} - {executionTask.TaskTemplateName}");
                        await _mediator.Send(new SyncExecutionItem.Command(executionTask.Id), cancellationToken);

                        order++;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, $"Cannot sync task {executionTask.Id}");
                    }

                #endregion
                

                #region Position Updates

                // Positions queued while offline; each one becomes a SetTaskPosition command
                // carrying the task id and coordinates.
                var positions = await cache.GetOrCreateObject("offline-task-position", () => new List<SetTaskPositionCommand>());

                // What is sent leaves the queue; what fails stays for the next sync.
                var unsentPositions = positions.ToList();
                order = 1;
                // The loop enumerates the original list while sent entries are removed from the
                // copy, because removing items from a list during enumeration would throw.
                foreach (var position in positions)
                    try
                    {
                        if (!_connectivityService.IsConnected())
                            throw new Exception("Offline, cannot sync");

                        _logger.LogInformation(
                            $"SYNC ACTION | Syncing {order} of {positions.Count()} Positions | {position.Id} - {position.Latitude} - {position.Longitude}");
                        _connectivityService.UpdateSync(
                            $"Syncing {order} of {positions.Count()} Positions");
                        await _mediator.Send(
                            new SetTaskPosition.Command
                            {
                                TaskId = position.Id,
                                Latitude = position.Latitude,
                                Longitude = position.Longitude
                            }, cancellationToken);
                        // An item is removed only after Send returns, so an item whose send throws
                        // stays in the copy.
                        unsentPositions.Remove(position);

                        order++;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, $"Cannot sync postion {position.Id}");
                    }
                // Writing the copy back replaces the cached queue. For example, with three
                // positions where the second fails, the cache then holds only the second.
                await cache.InsertObject("offline-task-position", unsentPositions);

                #endregion

                #region Clear Routes

                // Route clears run before route additions, so queued clear commands reach the
                // server ahead of the queued route points.
                var clearingRoutes = await cache.GetOrCreateObject("offline-clearing-routes", () => new List<ClearRouteCommand>());

                // What is sent leaves the queue; what fails stays for the next sync.
                var unsentClearingRoutes = clearingRoutes.ToList();
                order = 1;
                foreach (var route in clearingRoutes)
                    try
                    {
                        if (!_connectivityService.IsConnected())
                            throw new Exception("Offline, cannot sync");
                        
                        _connectivityService.UpdateSync(
                            $"Clearing {order} of {clearingRoutes.Count()} Routes");
                        await _mediator.Send(
                            new ClearTaskRoutes.Command(route.Id),
                            cancellationToken);
                        // This follows the same keep-on-failure rule as positions: only routes
                        // that were cleared leave the copy.
                        unsentClearingRoutes.Remove(route);

                        order++;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, $"Cannot clear route {route.Id}");
                    }
                await cache.InsertObject("offline-clearing-routes", unsentClearingRoutes);

                #endregion
                
                
                #region Route Updates

                // Each queued route point carries a timestamp as well as coordinates, and both are
                // passed unchanged to AddTaskRoute.
                var routes = await cache.GetOrCreateObject("offline-task-routes", () => new List<AddRouteCommand>());

                // What is sent leaves the queue; what fails stays for the next sync.
                var unsentRoutes = routes.ToList();
                order = 1;
                foreach (var route in routes)
                    try
                    {
                        if (!_connectivityService.IsConnected())
                            throw new Exception("Offline, cannot sync");

                        _logger.LogInformation(
                            $"SYNC ACTION | Syncing {order} of {routes.Count()} Routes | {route.Id} - {route.Latitude} - {route.Longitude}");
                        _connectivityService.UpdateSync(
                            $"Syncing {order} of {routes.Count()} Routes");
                        await _mediator.Send(
                            new AddTaskRoute.Command
                            {
                                TaskId = route.Id,
                                Timestamp = route.Timestamp,
                                Latitude = route.Latitude,
                                Longitude = route.Longitude
                            }, cancellationToken);
                        unsentRoutes.Remove(route);

                        order++;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, $"Cannot add route {route.Id}");
                    }
                // The remaining routes are saved before the final connectivity check, so the queue
                // is kept even if that check throws.
                await cache.InsertObject("offline-task-routes", unsentRoutes);
                
                // Unlike the per-item checks, this throw leaves the try block and lands in the
                // outer catch, which skips the log upload.
                if (!_connectivityService.IsConnected())
                    throw new Exception("Offline, cannot sync");
                
                await _mediator.Send(new UploadLogFile.Command(true), cancellationToken);
                #endregion
            }
            catch (Exception e)
            {
                // This catch covers the cache reads and writes and the log upload, which have no
                // per-item handler. It swallows the error, so Handle completes normally.
                _logger.LogError(e,
                    "** ERROR ** | Sync Action | There was an error attempting to complete a sync");
            }

            // This line is reached after a full run or a caught failure, so the syncing indicator
            // is cleared in both cases.
            _connectivityService.IsSyncing = false;

            
        }
    }
}
