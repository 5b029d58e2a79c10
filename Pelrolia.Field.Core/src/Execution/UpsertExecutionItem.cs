/*
 * Sends a finished execution item to the server, despite the upsert name. The handler logs the
 * whole serialized command at information level, then reads the current session for its access
 * token. It builds an execution API client at user-initiated priority and calls Complete with a
 * CompleteExecutionItemCommand that wraps the item. The command is marked IResilientAction, so any
 * behaviour bound to that interface can wrap the call. Errors from the session or API are not
 * caught here and reach the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Fusillade;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;

namespace Pelrolia.Field.Core.Execution;
public static class UpsertExecutionItem
{
    public class Command : IRequest, IResilientAction
    {
        public TaskExecutionItem Item { get; set; }


        public Command(TaskExecutionItem item)
        {
            Item = item;
        }
    }


    public class Handler : IRequestHandler<Command>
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

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Uploading Execution Item " + JsonConvert.SerializeObject(command));
            var userSession = await _currentSession.Get(cancellationToken);
            var executionApi = _apiFactory.Create<Pelrolia.Field.Core.Apis.Execution.IExecutionApi>(_apiDirectory.ExecutionUrl, userSession.AccessToken, Priority.UserInitiated);
            // Item is passed through unchanged; this handler does not check it for null.
            await executionApi.Complete(new CompleteExecutionItemCommand()
            {
                Item = command.Item
            });
        }
    }
}
