/*
 * Uploads a dirty execution item to the execution API as an ad hoc item. The handler gets the
 * current session, builds an API client from the directory's execution URL and the session's
 * access token, and posts the item with its start date as the start time. The command carries the
 * IResilientAction marker, which pipeline behaviors can recognise.
 */
using System;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Pelrolia.Field.Core.Apis.Execution;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Pelrolia.Field.Core.Execution;

public static class CompleteAdhocTask
{
    public class Command : IRequest, IResilientAction
    {
        public TaskExecutionDirtyItem Item { get; set; }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;
        private readonly ILogger<Handler> _logger;

        public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, 
            ICurrentSession currentSession, ILogger<Handler> logger)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
            _logger = logger;
        }

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            // The whole command is serialized into the log, including the full item.
            _logger.LogInformation("Uploading Execution Item " + JsonConvert.SerializeObject(command));

            var session = await _currentSession.Get(cancellationToken);

            // Fusillade's UserInitiated priority queues this request ahead of background traffic.
            var api = _apiFactory.Create<IExecutionApi>(_apiDirectory.ExecutionUrl, session.AccessToken, Fusillade.Priority.UserInitiated);

            await api.CreateAdhoc(new CreateAdhocExecutionItemCommand
            {
                Item = command.Item,
                StartedOn = command.Item.StartDate
            });
        }
    }
}
