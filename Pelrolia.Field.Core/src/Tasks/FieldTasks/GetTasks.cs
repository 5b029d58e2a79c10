/*
 * Returns the user's outstanding tasks merged with locally stored ad hoc tasks. Server tasks are
 * cached under "user-tasks" with an absolute expiry. A Reset request made while connected forces a
 * fresh server fetch that replaces the cache entry; otherwise the cached list is used and the
 * server is asked only when the entry is missing or expired. Ad hoc tasks come only from the local
 * cache.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using Pelrolia.Field.Core.Apis.Permissions.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Apis.Tasks;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;
using Akavache;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

[ExcludeFromCodeCoverage]
public static class GetTasks
{
    public class Request : IRequest<List<TaskMapItem>>, IResilientAction
    {
        /// <summary>
        /// Honoured only while connected; offline, a reset falls back to the cached list.
        /// </summary>
        public bool Reset { get; set; }
        /// <summary>
        /// Absolute expiry of the cached server list; when null it defaults to 24 hours from now,
        /// so a fetch at 09:00 keeps the list until 09:00 the next day.
        /// </summary>
        public DateTimeOffset? Window { get; set; }
    }

    public class Handler(
        IMobileApiFactory apiFactory,
        IApiDirectory apiDirectory,
        ICurrentSession currentSession,
        ILogger<Handler> logger,
        IMediator mediator,
        IConnectivityService connectivityService)
        : IRequestHandler<Request, List<TaskMapItem>>
    {
        readonly IBlobCache _cache = BlobCache.LocalMachine;

        public async Task<List<TaskMapItem>> Handle(Request request, CancellationToken cancellationToken)
        {
            async Task<List<TaskMapItem>> Fetch()
            {
                logger.LogInformation("Getting Tasks");

                var session = await currentSession.Get(cancellationToken);

                var api = apiFactory.Create<ITaskApi>(
                    apiDirectory.TaskApiUrl,
                    session.AccessToken);

                // The user's access groups, taken from the permissions request, scope the server
                // query.
                var permissions = await mediator.Send(new Permissions.GetPermissions.Request(), cancellationToken);

                return await api.GetTasks(new GetOutstandingTasksRequest
                {
                    AccessGroups = permissions.AccessGroups
                });
            }

            async Task<List<TaskMapItem>> GetAdhocTasks()
            {
                // When the key is absent an empty list is created; nothing here fetches ad hoc
                // tasks from the server.
                return await _cache.GetOrFetchObject(
                    "adhoc-tasks",
                    () => Task.FromResult(new List<TaskMapItem>())).FirstOrDefaultAsync();
            }

            if (request.Reset && connectivityService.IsConnected())
            {
                logger.LogInformation("Resetting Tasks in Cache");

                var tasks = await Fetch();

                await _cache.Invalidate("user-tasks");

                await _cache.InsertObject(
                    "user-tasks",
                    tasks,
                    request.Window ?? DateTimeOffset.Now.AddHours(24));

                var adhocTasks = await GetAdhocTasks();

                // Union drops items that compare equal under TaskMapItem's equality, so a task
                // present in both lists appears once.
                return tasks.Union(adhocTasks).ToList();
            }

            var cachedTasks = await _cache.GetOrFetchObject(
                "user-tasks",
                Fetch,
                request.Window ?? DateTimeOffset.Now.AddHours(24)).FirstOrDefaultAsync();

            var cachedAdhocTasks = await GetAdhocTasks();

            return cachedTasks.Union(cachedAdhocTasks).ToList();
        }
    }
}
