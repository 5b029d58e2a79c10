/*
 * Reports to the remote execution service that a field task cannot be completed. The handler logs
 * the attempt, resolves the current session, builds an execution API client bound to that
 * session's access token, and posts the task id, reason and execution time.
 */
using System.Diagnostics.CodeAnalysis;
using Pelrolia.Field.Core.Apis.Execution;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

[ExcludeFromCodeCoverage]
public static class CanNotCompleteTask
{
    public class Command : IRequest, IResilientAction
    {
        /// <summary>
        /// Sent to the service as ItemTaskId of the execution item command.
        /// </summary>
        public Guid Id { get; set; }
        public string Reason { get; set; } = null!;
        /// <summary>
        /// Passed through unchanged, so the caller decides which moment is recorded as the
        /// execution time.
        /// </summary>
        public DateTimeOffset ExecutedOn { get; set; }
    }

    public class Handler(
        ILogger<Handler> logger,
        IMobileApiFactory apiFactory,
        IApiDirectory apiDirectory,
        ICurrentSession currentSession)
        : IRequestHandler<Command>
    {
        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            logger.LogInformation(
                $"Attempting to mark task {command.Id} as 'Can Not Complete' with reason '{command.Reason}'");

            // The session is resolved on every call, so each client is built with the access token
            // current at that moment.
            var session = await currentSession.Get(cancellationToken);

            var api = apiFactory.Create<IExecutionApi>(
                apiDirectory.ExecutionUrl,
                session.AccessToken);

            await api.CanNotComplete(new CanNotCompleteExecutionItemCommand
            {
                ItemTaskId = command.Id,
                Reason = command.Reason,
                ExecutedOn = command.ExecutedOn
            });
        }
    }
}
