using System.Reactive.Linq;
using Akavache;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Permissions;

public static class NeedsPermissions
{
    public class Request : IRequest<bool>
    {
    }

    public class Handler : IRequestHandler<Request, bool>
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

        public async Task<bool> Handle(Request request, CancellationToken cancellationToken)
        {
            var maps = await BlobCache.LocalMachine.GetAllObjects<List<InventoryMapItem>>();

            // If this is the first time launching app and the user is offline we need to 
            // send them back to the start page so the PullToRefresh on Launch gets a chance to pull.
            // This is our first safe-guard on this method
            if (!maps.Any())
            {
                _logger.LogWarning("There are no inventory items in cache, must go refetch items from launch page");
                return true;
            }

            // The Inventory items in cache are there, we are offline so shouldn't fetch items
            // second safe guard
            if (!_connectivityService.IsConnected())
            {
                return false;
            }

            var response = await _mediator.Send(new GetPermissions.Request { Reset = true }, cancellationToken);
            if (response.ResetFlagSet)
            {
                _logger.LogWarning("Reset Flag set, must go fetch new items");
            }

            // Otherwise if we are online then determine if we need to get new items
            return response.ResetFlagSet;
        }
    }
}
