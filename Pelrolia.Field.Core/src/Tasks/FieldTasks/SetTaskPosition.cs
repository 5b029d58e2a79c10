/*
 * Records a new map position for a task, both locally and on the task service. The handler loads
 * the task through GetTask, overwrites its coordinates and saves it back with UpdateTaskCache
 * before any network work. This means the local copy changes even when offline. It then builds one
 * SetTaskPositionCommand. Depending on IConnectivityService, that command is either sent to the
 * task API with the session's access token or queued in the local machine cache under
 * "offline-task-position".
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
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public static class SetTaskPosition
{
    public class Command : IRequest, IResilientAction
    {
        public Guid TaskId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly ILogger<Handler> _logger;
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;
        private readonly IConnectivityService _connectivityService;
        private readonly IMediator _mediator;

        public Handler(ILogger<Handler> logger,
                       IMobileApiFactory apiFactory,
                       IApiDirectory apiDirectory,
                       ICurrentSession currentSession,
                       IConnectivityService connectivityService,
                       IMediator mediator)
        {
            _logger = logger;
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
            _connectivityService = connectivityService;
            _mediator = mediator;
        }

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            // The task must exist, because the result is used without a null check. Its
            // coordinates are changed on the returned object itself.
            var item = await _mediator.Send(new GetTask.Request(command.TaskId), cancellationToken);
            item.Latitude = command.Latitude;
            item.Longitude = command.Longitude;

            await _mediator.Send(new UpdateTaskCache.Request(item), cancellationToken);

            _logger.LogInformation($"Attempting to set task {command.TaskId}'s position as [{command.Latitude},{command.Longitude}]");

            var taskPositionCommand = new SetTaskPositionCommand
            {
                Id = command.TaskId,
                Latitude = command.Latitude,
                Longitude = command.Longitude
            };

            if (!_connectivityService.IsConnected())
            {
                // The queue is read as a whole list, appended to, and written back whole. An
                // absent key starts from an empty list.
                var positions = await BlobCache.LocalMachine.GetOrCreateObject("offline-task-position", () => new List<SetTaskPositionCommand>());
                // Contains uses SetTaskPositionCommand's equality. A repeat with identical values
                // is skipped only if that type compares by value. A different position for the
                // same task is always added as a separate entry.
                if (!positions.Contains(taskPositionCommand))
                {
                    positions.Add(taskPositionCommand);
                    await BlobCache.LocalMachine.InsertObject("offline-task-position", positions);
                }
            }
            else
            {
                // When connected, the command goes straight to the task API and nothing is queued.
                var session = await _currentSession.Get(cancellationToken);
                await _apiFactory.Create<ITaskApi>(_apiDirectory.TaskApiUrl, session.AccessToken)
                .SetPosition(taskPositionCommand);
            }
        }
    }
}
