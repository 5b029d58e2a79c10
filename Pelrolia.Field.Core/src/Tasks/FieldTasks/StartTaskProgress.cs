/*
 * Tells the task service that work on a task has begun, then hands the task back to the caller.
 * The handler logs the whole command as JSON at debug level and gets the current session. It then
 * calls StartProgress on a task API client built from the directory URL and the access token.
 */
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Apis.Tasks;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public static class StartTaskProgress
{
    public class Command : IRequest<TaskMapItem>, IResilientAction
    {
        public Command(TaskMapItem item)
        {
            Item = item;
        }

        public TaskMapItem Item { get; }
    }

    public class Handler : IRequestHandler<Command, TaskMapItem>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;
        private readonly ILogger<Handler> _logger;

        public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession currentSession, ILogger<Handler> logger)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
            _logger = logger;
        }
        public async Task<TaskMapItem> Handle(Command command, CancellationToken cancellationToken)
        {
            _logger.LogDebug($"Starting Task {Newtonsoft.Json.JsonConvert.SerializeObject(command)}");

            var session = await _currentSession.Get(cancellationToken);
            // Only the task's Id is sent, and the other TaskMapItem fields stay local.
            await _apiFactory.Create<ITaskApi>(_apiDirectory.TaskApiUrl, session.AccessToken)
                .StartProgress(new StartTaskProgressCommand
                {
                    Id = command.Item.Id,
                });
            // Returns the same instance it received, unchanged, and updates no cache. Any local
            // state change is left to the caller.
            return command.Item;
        }
    }
}
