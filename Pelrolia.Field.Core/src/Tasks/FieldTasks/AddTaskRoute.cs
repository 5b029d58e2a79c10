/*
 * Records one point on a task's route, either uploading it at once or, when
 * IConnectivityService.IsConnected reports no connection, keeping it in Akavache's local blob
 * cache. The handler first copies the command into an AddRouteCommand, which both branches use.
 * Offline, it appends that object to a single list shared by every task under one cache key.
 * Online, it reads the current session, builds a task API client with the session's access token
 * and posts the point.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Apis.Tasks;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public static class AddTaskRoute
{
    /// <summary>
    /// Carries one route point: TaskId names the task, Timestamp the moment recorded for the point,
    /// and Latitude and Longitude its position.
    /// </summary>
    public class Command : IRequest, IResilientAction
    {
        public Guid   TaskId     { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude   { get; set; }
        public double Longitude  { get; set; }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly ILogger<Handler>        _logger;
        private readonly IMobileApiFactory       _apiFactory;
        private readonly IApiDirectory           _apiDirectory;
        private readonly ICurrentSession         _currentSession;
        private readonly IConnectivityService    _connectivityService;

        public Handler(ILogger<Handler> logger, IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession currentSession, IConnectivityService connectivityService)
        {
            _logger              = logger;
            _apiFactory          = apiFactory;            
            _apiDirectory        = apiDirectory;
            _currentSession      = currentSession;
            _connectivityService = connectivityService;
        }
        
        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            // Every failure, offline or online, is logged and thrown on, so the caller learns
            // that the point was neither sent nor cached.
            try
            {
                // Serializes the whole command with Newtonsoft.Json into the log message, so every
                // field appears in the log line.
                _logger.LogInformation($"ADD ROUTE | TASK:{command.TaskId} | Attempting to add route: {Newtonsoft.Json.JsonConvert.SerializeObject(command)}");

                // The same object is the element stored in the offline list and the body sent
                // online; the task id goes into its Id property.
                var commandRoute = new AddRouteCommand
                {
                    Id        = command.TaskId,
                    Timestamp = command.Timestamp,
                    Latitude  = command.Latitude,
                    Longitude = command.Longitude
                };
                
                /*
                 * OFFLINE
                 */
                if (_connectivityService.IsConnected() == false)
                {
                    _logger.LogInformation($"ADD ROUTE | TASK:{command.TaskId} | OFFLINE | Caching route data for offline use.");

                    var cache = BlobCache.LocalMachine;
                    // One key holds points for every task, so two tasks recorded offline end up in
                    // one list, with each entry told apart by its Id.
                    var key   = "offline-task-routes";

                    // GetOrCreateObject returns the stored list, or a new empty list when nothing
                    // is stored yet, so the first offline point starts the list.
                    var routes = await cache.GetOrCreateObject(key, () => new List<AddRouteCommand>());

                    // The duplicate check uses List.Contains, so whether a repeat of a point is
                    // skipped depends on how AddRouteCommand defines equality.
                    if (!routes.Contains(commandRoute))
                    {
                        routes.Add(commandRoute);

                        // InsertObject writes the whole list back under the key, replacing the
                        // copy stored before.
                        await cache.InsertObject(key, routes);

                        _logger.LogInformation($"ADD ROUTE | TASK:{command.TaskId} | OFFLINE | Route cached successfully.");
                    }
                    else
                    {
                        _logger.LogInformation($"ADD ROUTE | TASK:{command.TaskId} | OFFLINE | Route already exists in cache.");
                    }
                }
                else
                {
                    /*
                     * ONLINE
                     */
                    _logger.LogInformation($"ADD ROUTE | TASK:{command.TaskId} | ONLINE | Uploading Route");
                    
                    // The session is read on each call, so the API client below gets the access
                    // token current at upload time.
                    var session      = await _currentSession.Get(cancellationToken);
                    var routeService = _apiFactory.Create<ITaskApi>(_apiDirectory.TaskApiUrl, session.AccessToken);
                    
                    await routeService.AddRoute(commandRoute);

                    _logger.LogInformation($"ADD ROUTE | TASK:{command.TaskId} | ONLINE | Successfully Uploaded Route");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"ADD ROUTE | TASK:{command.TaskId} | Failed to add route.");
                throw;
            }
        }
    }
}
