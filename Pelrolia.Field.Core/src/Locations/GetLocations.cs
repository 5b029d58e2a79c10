/*
 * Builds the list of locations shown to the user and keeps it in the local Akavache cache under a
 * single key. Handle serves the cached list and fetches only when the entry is absent or expired.
 * On a reset while online, it fetches a fresh list and overwrites the entry instead. Fetch gets
 * the session and permissions and calls the locations API filtered by the user's access groups. It
 * then adds a map marker to each location, along with counts of its inventory items and tasks.
 */
using Pelrolia.Field.Core.Apis.Locations;
using Pelrolia.Field.Core.Apis.Locations.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Inventory;
using Pelrolia.Field.Core.Locations.Views;
using Pelrolia.Field.Core.Permissions;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Akavache;
using Fusillade;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Locations;

public static class GetLocations
{
    public class Request : IRequest<List<LocationMapItem>>, IResilientAction
    {
        public bool Reset { get; set; }
        /// <summary>
        /// Absolute expiry for the cached entry; when null it defaults to 24 hours from the moment
        /// the request is handled.
        /// </summary>
        public DateTimeOffset? Window { get; set; }
    }

    public class Handler(
        IMobileApiFactory apiFactory, 
        IApiDirectory apiDirectory,
        ICurrentSession currentSession,
        ILogger<Handler> logger, 
        IMediator mediator,
        IConnectivityService connectivityService)
        : IRequestHandler<Request, List<LocationMapItem>>
    {
        private readonly IBlobCache _cache = BlobCache.LocalMachine;

        public async Task<List<LocationMapItem>> Handle(Request request, CancellationToken cancellationToken)
        {
            // Handles Refresh
            if (request.Reset && connectivityService.IsConnected())
            {
                logger.LogInformation("Resetting Locations in Cache");
                // Fetching before invalidating means a failed fetch throws here and leaves the old
                // cached entry in place.
                var list = await Fetch(cancellationToken);
                await _cache.Invalidate("user-locations");
                await _cache.InsertObject("user-locations", list, request.Window ?? DateTimeOffset.Now.AddHours(24));
                return list;
            }
            
            return await _cache.GetOrFetchObject(
                "user-locations", 
                () => Fetch(cancellationToken),
                request.Window ?? DateTimeOffset.Now.AddHours(24)
            ).FirstOrDefaultAsync(); // Will fetch from the service if not in cache
        }

        private async Task<List<LocationMapItem>> Fetch(CancellationToken cancellationToken)
        {
            logger.LogInformation("Getting Locations");

            var session = await currentSession.Get(cancellationToken);
            
            var api = apiFactory.Create<ILocationsApi>(apiDirectory.LocationsUrl, session.AccessToken, Priority.UserInitiated);
            var permissions = await mediator.Send(new Permissions.GetPermissions.Request(), cancellationToken);
            
            var locations = await api.GetLocations(new GetLocationsRequest {AccessGroups = permissions.AccessGroups});
            var inventory = await mediator.Send(new GetInventoryItems.Request(), cancellationToken);
            var tasks = await mediator.Send(new Tasks.FieldTasks.GetTasks.Request(), cancellationToken);
            
            // Each count scans the whole inventory or task list, so the work grows with locations
            // times items. Tasks are matched on the location id as text.
            return locations.Select(x => new LocationMapItem(x)
            {
                Marker = LocationHelpers.BuildMarker(x),
                InventoryCount = inventory.Count(v => v.LocationId == x.Id),
                TaskCount = tasks.Count(v => v.LocationId == x.Id.ToString())
            }).ToList();
        }
    }
}
