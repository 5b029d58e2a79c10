/*
 * Rebuilds the whole "user-locations" cache entry by recomputing every cached location's marker
 * and its inventory and task counts. Inventory items and tasks are fetched through the mediator.
 * The entry is then invalidated and written again. UpdateLocationCache refreshes a single item in
 * the same key.
 */
using Akavache;
using MediatR;
using Pelrolia.Field.Core.Locations.Views;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Locations;

public static class RebuildLocationCache
{
    public class Request : IRequest
    {
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        /// <summary>
        /// If nothing is cached, GetOrCreateObject supplies an empty list with a 24-hour expiry,
        /// and the rebuild writes back an empty list.
        /// </summary>
        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            // Get existing cached locations
            var existingLocations = await BlobCache.LocalMachine.GetOrCreateObject("user-locations",
                () => new List<LocationMapItem>(), DateTimeOffset.Now.AddHours(24));
            
            // Get active inventory items 
            var inventory = await _mediator.Send(new Inventory.GetInventoryItems.Request(), cancellationToken);
            
            // Get active task items
            var tasks = await _mediator.Send(new Tasks.FieldTasks.GetTasks.Request(), cancellationToken);
            
            // Build new locations list and set marker values
            var locations = existingLocations.Select(x => new LocationMapItem(x)
            {
                Marker = LocationHelpers.BuildMarker(x),
                InventoryCount = inventory.Count(v => v.LocationId == x.Id),
                TaskCount = tasks.Count(v => v.LocationId == x.Id.ToString())
            
            }).ToList();

            await BlobCache.LocalMachine.Invalidate("user-locations");

            // No expiry is passed here, unlike the 24-hour expiry used when GetOrCreateObject
            // first creates the empty list.
            await BlobCache.LocalMachine.InsertObject("user-locations", locations);
        }
    }


}
