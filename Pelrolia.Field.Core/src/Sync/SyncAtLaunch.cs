/*
 * At launch, syncs data and resets the cache when it is stale, but only if the connectivity
 * service reports a connection; offline, the command does nothing. Staleness is judged from the
 * "Last_Cache" entry in the local machine blob cache.
 */
using Akavache;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Sync;

public static class SyncAtLaunch
{
    public class Command: IRequest{}


    public class Handler : IRequestHandler<Command>
    {
        private readonly IMediator _mediator;
        private readonly IConnectivityService _connectivityService;
        private readonly ILogger<Handler> _logger;

        public Handler(IMediator mediator, IConnectivityService connectivityService,
            ILogger<Handler> logger)
        {
            _mediator = mediator;
            _connectivityService = connectivityService;
            _logger = logger;
        }

        public async Task Handle(Command request, CancellationToken cancellationToken)
        {
            if (_connectivityService.IsConnected())
            {
                _logger.LogInformation("app is online and is connected, attempt to sync and reset cache");
                //device is online attempt to sync
                await _mediator.Send(new SyncData.Request(), cancellationToken);

    
                DateTimeOffset? lastSyncDate = null;
                // A missing entry raises KeyNotFoundException, which is swallowed so lastSyncDate
                // stays null and forces a reset; other exceptions still propagate.
                try
                {
                    var cache = BlobCache.LocalMachine;
                    lastSyncDate = await cache.GetObject<DateTimeOffset>("Last_Cache");
                }
                catch (KeyNotFoundException)
                {
                }

                // DateTime.Now converts to a local DateTimeOffset for the comparison, so an entry
                // written 90 minutes ago falls before the one-hour cutoff and triggers a reset,
                // while one from 30 minutes ago does not.
                if (lastSyncDate == null || lastSyncDate < DateTime.Now.AddHours(-1))
                {
                    //Reset cache
                    await _mediator.Send(new ResetCache.Request(), cancellationToken);
                }
            }
        }
    }
}
