/*
 * Sends a release for one task to the execution service. The handler logs the task id and gets the
 * current session. It builds an IExecutionApi client from the directory's execution URL and the
 * session's access token. It then posts a ReleaseExecutionItemCommand that carries Id as
 * ItemTaskId and ReleasedOn as given.
 */
using Pelrolia.Field.Core.Apis.Execution;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public static class ReleaseTask
{
    public class Command : IRequest, IResilientAction
    {
        /// <summary>
        /// Identifies the task to release; it travels to the service as ItemTaskId.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Forwarded unchanged, so the release time and its offset are whatever the caller set.
        /// </summary>
        public DateTimeOffset ReleasedOn { get; set; }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly ILogger<Handler> _logger;
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;

        public Handler(ILogger<Handler> logger, IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession currentSession)
        {
            _logger = logger;
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
        }

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"Attempting to release task {command.Id}");        
            // The session is read on every call, so the request carries the current access token.
            // Nothing in the local cache is changed here.
            var session = await _currentSession.Get(cancellationToken);
            await _apiFactory.Create<IExecutionApi>(_apiDirectory.ExecutionUrl, session.AccessToken)
                .Release(
                    new ReleaseExecutionItemCommand
                    {
                        ItemTaskId = command.Id,
                        ReleasedOn = command.ReleasedOn
                    });
        }
    }
}
