/*
 * Answers inventory searches from the cached suggestion list. On a cache miss, the fetch gets the
 * current location and sends a build request, and that request also writes the cache. The handler
 * then keeps only names containing the search term, ignoring case, and sorts by ascending
 * distance. If Take is set, only that many items are kept.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Core.Views;
using MediatR;
using Newtonsoft.Json;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Inventory.Map
{
    public static class SearchSuggestedInventoryItems
    {
        public class Request : IRequest<List<SuggestedMapItem<InventoryMapItem>>>
        {
            public Request(string searchTerm = null)
            {
                SearchTerm = searchTerm;
            }

            public string SearchTerm { get; set; }

            public int? Take { get; set; }
        }

        public class Handler :
            IRequestHandler<Request, List<SuggestedMapItem<InventoryMapItem>>>
        {
            private readonly IMediator _mediator;

            public Handler(IMediator mediator)
            {
                _mediator = mediator;
            }

            public async Task<List<SuggestedMapItem<InventoryMapItem>>> Handle(Request request, CancellationToken cancellationToken)
            {
                // On a cache miss this builds the list with distances from the device's position.
                var items = await BlobCache.LocalMachine.GetOrFetchObject(
                    key: BuildSuggestedInventoryItems.Key,
                    fetchFunc: async () =>
                    {
                        var here = await _mediator.Send(new CurrentLocation.Request(), cancellationToken);
                        // If no location comes back, 0,0 is used, so distances are measured from
                        // that point instead of the request failing.
                        return await _mediator.Send(new BuildSuggestedInventoryItems.Request { Latitude = here?.Latitude ?? 0, Longitude = here?.Longitude ?? 0 }, cancellationToken);
                    },
                    absoluteExpiration: DateTimeOffset.Now.AddHours(1))
                    .FirstOrDefaultAsync();

                if (!string.IsNullOrEmpty(request.SearchTerm))
                {
                    // Lowercasing both sides makes the match ignore case, so the term "Pump" keeps
                    // an item named "Water pump".
                    items = items?.Where(x => x.Name.ToLower().Contains(request.SearchTerm.ToLower())).ToList();
                }

                // Sorting happens after filtering, so Take returns the nearest matches: Take 3
                // over five matches gives the three closest.
                items = items?.OrderBy(x => x.Distance).ToList();

                if (request.Take.HasValue)
                {
                    // If Take exceeds the count, all items are kept; Take 0 returns an empty list.
                    items = items?.Take(request.Take.Value).ToList();
                }

                return items;
            }
        }
    }
}
