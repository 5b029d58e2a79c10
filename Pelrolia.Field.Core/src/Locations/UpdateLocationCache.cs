/*
 * Refreshes one location inside the cached "user-locations" list. The handler recomputes the
 * marker and counts of inventory items and tasks for the passed location, then either replaces the
 * cached entry with the same Id or appends it. It writes the whole list back. The counting rules
 * match RebuildLocationCache.
 */
using Akavache;
using MediatR;
using Pelrolia.Field.Core.Locations.Views;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Locations;

public static class UpdateLocationCache
{
    public class Request : IRequest
    {
        public LocationMapItem Location { get; set; }

        public Request(LocationMapItem location)
        {
            Location = location;    
        }
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            // Get existing cached locations
            var cachedLocations = await BlobCache.LocalMachine.GetOrCreateObject("user-locations",
                () => new List<LocationMapItem>(), DateTimeOffset.Now.AddHours(24));
            
            // This is null when no cached location has the same Id.
            var location = cachedLocations.FirstOrDefault(x => x.Id == request.Location.Id);

            // All inventory items and tasks are fetched even though only this location's counts
            // are needed.
            var inventory = await _mediator.Send(new Inventory.GetInventoryItems.Request(), cancellationToken);

            var tasks = await _mediator.Send(new Tasks.FieldTasks.GetTasks.Request(), cancellationToken);
            
            // These assignments change the caller's LocationMapItem in place, so the caller sees
            // the new marker and counts after the send completes.
            request.Location.Marker = LocationHelpers.BuildMarker(request.Location);
            request.Location.InventoryCount = inventory.Count(v => v.LocationId == request.Location.Id);
            request.Location.TaskCount = tasks.Count(v => v.LocationId == request.Location.Id.ToString());
            
            // Update the field location in the cache
            var index = cachedLocations.IndexOf(location);

            // When no cached entry matched, location is null, and IndexOf returns -1 unless the
            // list holds a null entry, so the item is appended.
            if (index != -1)
            {
                cachedLocations[index] = request.Location;
            }
            else
            {
                cachedLocations.Add(request.Location);
            }

            // The full list is written back without an expiry, overwriting the earlier entry.
            await BlobCache.LocalMachine.InsertObject("user-locations", cachedLocations);
        }
    }
}
