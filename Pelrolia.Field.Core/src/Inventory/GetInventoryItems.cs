/*
 * Loads the inventory item list through Akavache's local-machine blob cache. It calls the
 * inventory API only when there is no live cache entry, or when a reset is requested while the
 * device is online. Handle chooses between a forced refresh and a get-or-fetch. Both paths go
 * through Fetch, which builds an API client with the current session's access token.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Inventory;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Inventory;

public static class GetInventoryItems
{
    /// <summary>
    /// Shared with UpdateInventoryItemCache, which rewrites the cached list under this same key.
    /// </summary>
    public const string CacheKey = "inventory-items";

    public class Request : IRequest<List<InventoryMapItem>>, IResilientAction
    {
        public bool Reset { get; set; }

        /// <summary>
        /// Absolute expiry for the cached list; when null, both paths use 24 hours from the moment
        /// of the call.
        /// </summary>
        public DateTimeOffset? Window { get; set; }
    }

    public class Handler : IRequestHandler<Request, List<InventoryMapItem>>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;
        private readonly ILogger<Handler> _logger;
        private readonly IConnectivityService _connectivityService;

        public Handler(IMobileApiFactory apiFactory,
            IApiDirectory apiDirectory,
            ICurrentSession currentSession,
            ILogger<Handler> logger,
            IConnectivityService connectivityService)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
            _logger = logger;
            _connectivityService = connectivityService;
        }
        
        public async Task<List<InventoryMapItem>> Handle(Request request, CancellationToken cancellationToken)
        {
            var cache = BlobCache.LocalMachine;

            // Offline, a reset request falls through to the get-or-fetch below, so cached data is
            // served instead of failing.
            if(request.Reset && _connectivityService.IsConnected())
            {
                _logger.LogInformation("Resetting Inventory in Cache");
                
                // Fetching before invalidating means a failed fetch throws while the old cached
                // list is still in place.
                List<InventoryMapItem> data = await Fetch(cancellationToken);

                await cache.Invalidate(CacheKey);

                await cache.InsertObject(CacheKey, data, request.Window ?? DateTimeOffset.Now.AddHours(24));

                return data;
            }

            // Returns the cached list if its key is present and unexpired; otherwise Fetch runs
            // and its result is stored with the expiry. FirstOrDefaultAsync turns the observable
            // into a single awaited value.
            return await cache.GetOrFetchObject(CacheKey,
                () => Fetch(cancellationToken),
                request.Window ?? DateTimeOffset.Now.AddHours(24))
                .FirstOrDefaultAsync();
        }

        private async Task<List<InventoryMapItem>> Fetch(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Retrieving Inventory Items");

            var session = await _currentSession.Get(cancellationToken);

            var api = _apiFactory.Create<IInventoryApi>(_apiDirectory.InventoryApiUrl, session.AccessToken);

            return await api.GetItems();
        }
    }
}
