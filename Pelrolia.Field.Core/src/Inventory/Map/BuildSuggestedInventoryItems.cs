/*
 * Builds the inventory suggestion list for one position and caches it. The handler gets all
 * inventory items through the mediator and keeps only anchors flagged for card display. It
 * converts each item with BuildSuggestedInventoryItem, passing the request's coordinates, and
 * stores the list in the local Akavache cache for one hour before returning it.
 * SearchSuggestedInventoryItems reads that list back under the same key.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Inventory.Views;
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
    public static class BuildSuggestedInventoryItems
    {
        /// <summary>
        /// The cache key is shared with SearchSuggestedInventoryItems, so renaming it here alone
        /// would make every search miss the cache and rebuild.
        /// </summary>
        public const string Key = "inventory-suggestions";

        public class Request : IRequest<List<SuggestedMapItem<InventoryMapItem>>>
        {
            public double Latitude { get; set; }

            public double Longitude { get; set; }
        }

        public class Handler : IRequestHandler<Request, List<SuggestedMapItem<InventoryMapItem>>>
        {
            private readonly IMediator _mediator;

            public Handler(IMediator mediator)
            {
                _mediator = mediator;
            }

            public async Task<List<SuggestedMapItem<InventoryMapItem>>> Handle(Request request, CancellationToken cancellationToken)
            {
                var items = await _mediator.Send(new GetInventoryItems.Request(), cancellationToken);

                items.ForEach(x =>
                {
                    // Null Anchors become an empty list so the filter cannot throw, and the items
                    // are changed in place before conversion.
                    x.Anchors = (x.Anchors ?? new List<InventoryAnchorView>()).Where(e => e.DisplayCardItem).ToList();
                });

                var suggestedItems = items
                    .Select(x => BuildSuggestedInventoryItem.ToSuggestedMapItem(x, request.Latitude, request.Longitude))
                    .ToList();

                // The cache entry is written before the list is returned and expires one hour
                // after this call.
                await BlobCache.LocalMachine.InsertObject(Key, suggestedItems, DateTimeOffset.Now.AddHours(1));

                return suggestedItems;
            }
        }
    }
}
