using Akavache;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Inventory.Map;
using MediatR;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Inventory;

public static class UpdateInventoryItemCache
{
    public class Request : IRequest
    {
        public Request(InventoryMapItem item)
        {
            Item = item;
        }

        public InventoryMapItem Item { get; set; }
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
            var cache = BlobCache.LocalMachine;

            // Only an existing cached list is updated; with nothing cached (a missing or expired
            // key answers null), the item is not stored and suggestions are not rebuilt.
            var items = await cache.GetObject<List<InventoryMapItem>>(GetInventoryItems.CacheKey).Catch((KeyNotFoundException _) => Observable.Return<List<InventoryMapItem>>(null));

            if (items != null)
            {
                var item = items.FirstOrDefault(x => x.Id == request.Item.Id);

                // IndexOf gets -1 when no id matched, so a null item just leads to the Add branch.
                var index = items.IndexOf(item!);

                if (index != -1)
                {
                    items[index] = request.Item;
                }
                else
                {
                    items.Add(request.Item);
                }

                // The expiry resets to 24 hours even if the list was loaded with a custom Window.
                await cache.InsertObject(GetInventoryItems.CacheKey, items, DateTimeOffset.Now.AddHours(24));

                // refresh mapped suggestions cache items even if just an update, measured from the device's position
                var here = await _mediator.Send(new CurrentLocation.Request(), cancellationToken);
                await _mediator.Send(new BuildSuggestedInventoryItems.Request { Latitude = here?.Latitude ?? 0, Longitude = here?.Longitude ?? 0 }, cancellationToken);
            }
        }
    }
}
