/*
 * Returns suggested locations ordered by distance, optionally filtered by name and cut to a count.
 * The list is read from Akavache's LocalMachine cache under BuildSuggestedLocationItems.Key. On a
 * miss or an expired entry, it is built from the device's current position and stored for one
 * hour. Filtering, sorting and trimming work on the cached list and are never written back.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Core.Views;
using Pelrolia.Field.Core.Locations.Views;
using MediatR;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Locations.Map;

public static class SearchSuggestedLocationItems
{
    public class Request : IRequest<List<SuggestedMapItem<LocationMapItem>>>
    {
        public string SearchTerm { get; set; }
        /// <summary>
        /// Null means no limit.
        /// </summary>
        public int? Take { get; set; }

        public Request(string searchTerm = null)
        {
            SearchTerm = searchTerm;
        }
    }

    public class Handler : IRequestHandler<Request, List<SuggestedMapItem<LocationMapItem>>>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task<List<SuggestedMapItem<LocationMapItem>>> Handle(Request request, CancellationToken cancellationToken)
        {
            var items = await BlobCache
                .LocalMachine
                .GetOrFetchObject(BuildSuggestedLocationItems.Key,
                    async () =>
                    {
                        // Distances are measured from the device's position.
                        var here = await _mediator.Send(new CurrentLocation.Request(), cancellationToken);
                        // A null position falls back to latitude 0 and longitude 0, so distances
                        // are then measured from that point.
                        return await _mediator.Send(new BuildSuggestedLocationItems.Request { Latitude = here?.Latitude ?? 0, Longitude = here?.Longitude ?? 0 }, cancellationToken);
                    },
                    DateTimeOffset.Now.AddHours(1))
                .FirstOrDefaultAsync();

            // A null or empty term skips filtering and keeps every item.
            if (!string.IsNullOrEmpty(request.SearchTerm))
            {
                // Both sides are lowercased, so the match ignores case; for example, "dock"
                // matches "North Dock".
                items = items?.Where(x => x.Name.ToLower().Contains(request.SearchTerm.ToLower())).ToList();
            }

            // Sorting happens after filtering, so a trimmed result holds the nearest matches; a
            // null list stays null.
            items = items?.OrderBy(x => x.Distance).ToList();

            if (request.Take.HasValue)
            {
                // With Take = 3 and 10 items, the 3 nearest are kept; a Take larger than the count
                // keeps all of them.
                items = items?.Take(request.Take.Value).ToList();
            }

            return items;
        }
    }
}
