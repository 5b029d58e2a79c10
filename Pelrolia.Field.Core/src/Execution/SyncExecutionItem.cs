/*
 * Pushes one locally cached execution item to the server when it is ready. The item is read from
 * the local-machine cache under "Task_Execution_{id}", the same key format that
 * UpdateDirtyExecutionItemCache writes. Only when the device is online and the item is
 * ReadyToCommit does it act. Of the task statuses, only Completed leads to a call, which sends
 * CompleteExecutionItem. Every exception, including a missing cache key, is logged and swallowed,
 * so the caller is never told whether the sync happened.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Tasks.Views;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Execution;
public static class SyncExecutionItem
{
    public class Command : IRequest
    {
        public Guid Id { get; set; }

        public Command(Guid id)
        {
            Id = id;
        }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly IMediator _mediator;
        private readonly IConnectivityService _connectivityService;
        private readonly ILogger<Handler> _logger;
        public Handler(IMediator mediator, IConnectivityService connectivityService, ILogger<Handler> logger)
        {
            _mediator = mediator;
            _connectivityService = connectivityService;
            _logger = logger;
        }
        public async Task Handle(Command request, CancellationToken cancellationToken)
        {
            try
            {

                var key = $"Task_Execution_{request.Id}";

                // The cache is read before connectivity is checked, so a missing key throws
                // KeyNotFoundException and is logged even when offline.
                var item = await BlobCache.LocalMachine.GetObject<TaskExecutionDirtyItem>(key);



                if (_connectivityService.IsConnected() && item.ReadyToCommit)
                {

                    // Statuses other than Completed match no case, so the item is left in the
                    // cache unchanged.
                    switch (item.CurrentTaskStatus)
                    {
                        case TaskItemStatusEnum.Completed:
                            {
                                _logger.LogInformation($"SYNC ACTION | Completing Execution Item | {item.Id} - {item.TaskTarget.Identifier} - {item.TaskTemplateName}");

                                await _mediator.Send(new CompleteExecutionItem.Command(item.Id), cancellationToken);

                                break;
                            }


                    }

                }

            }
            catch (Exception e)
            {
                _logger.LogError(e, $"** ERROR ** | Execution Action | There was an error attempting to Sync execution task {request.Id}");
            }
        }
    }
}
