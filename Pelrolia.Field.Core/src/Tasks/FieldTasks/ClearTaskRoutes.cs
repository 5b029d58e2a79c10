/*
 * Clears the stored route of one task, either at once through the task API or, when the device is
 * offline, by queuing the request in the local blob cache. The offline queue is a single list kept
 * under the key "offline-clearing-routes", and this handler only adds to it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Apis.Tasks;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Pelrolia.Field.Core.Connectivity;
using Akavache;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

[ExcludeFromCodeCoverage]
public static class ClearTaskRoutes
{
    public class Command : IRequest, IResilientAction
    {
        public Command(Guid taskId)
        {
            TaskId = taskId;
        }

        public Guid TaskId { get; set; }
    }

    public class Handler(
        ILogger<Handler> logger,
        IMobileApiFactory apiFactory,
        IApiDirectory apiDirectory,
        ICurrentSession currentSession,
        IConnectivityService connectivityService)
        : IRequestHandler<Command>
    {
        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            logger.LogInformation($"Attempting to clear route for task {command.TaskId}");

            var clearRouteCommand = new ClearRouteCommand
            {
                Id = command.TaskId
            };

            // Offline requests return early without reading the session or calling the API, so no
            // network access is attempted.
            if (!connectivityService.IsConnected())
            {
                // On first use an empty list is created for this key, so pending holds a list
                // here.
                var pending = await BlobCache.LocalMachine.GetOrCreateObject("offline-clearing-routes", () =>
                {
                    return new List<ClearRouteCommand>();
                });

                // Duplicate detection depends on how ClearRouteCommand defines equality, since a
                // new instance is built on every call.
                if (!pending.Contains(clearRouteCommand))
                {
                    pending.Add(clearRouteCommand);
                    // The whole list is written back, replacing the cached copy, and only when a
                    // new command was added.
                    await BlobCache.LocalMachine.InsertObject("offline-clearing-routes", pending);
                }
                return;
            }

            var session = await currentSession.Get(cancellationToken);

            var api = apiFactory.Create<ITaskApi>(
                apiDirectory.TaskApiUrl,
                session.AccessToken);

            await api.ClearRoutes(clearRouteCommand);
        }
    }
}
