/*
 * Chains three MediatR requests into one command: data sync, log file upload, then cache reset,
 * each awaited before the next one starts.
 */
using Akavache;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Logs;
using MediatR;

namespace Pelrolia.Field.Core.Sync;

public static class SyncAndResetData
{
    public class Command: IRequest{}

    public class Handler : IRequestHandler<Command>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task Handle(Command request, CancellationToken cancellationToken)
        {
            // Sync runs first so the cache reset comes only after the data is sent; an exception
            // from any step stops the steps after it.
            await _mediator.Send(new SyncData.Request(), cancellationToken);
            await _mediator.Send(new UploadLogFile.Command(false), cancellationToken); // Upload log file
            await _mediator.Send(new ResetCache.Request(), cancellationToken); //Reset cache
        }
    }
}
