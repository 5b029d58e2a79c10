/*
 * Answers a location-items query by asking the mediator for the full inventory list and keeping
 * only the items whose location id equals the requested one.
 */
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Inventory;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Locations;

public static class GetLocationItems
{
    public class Request(Guid locationId) : IRequest<List<InventoryMapItem>>
    {
        public Guid LocationId { get; set; } = locationId;
    }

    public class Handler(IMediator mediator) : IRequestHandler<Request, List<InventoryMapItem>>
    {
        /// <summary>
        /// Filters the full inventory list in memory; an unknown id yields an empty list, not null.
        /// </summary>
        public async Task<List<InventoryMapItem>> Handle(Request request, CancellationToken cancellationToken)
        {
            // Each call fetches every inventory item, so the cost grows with the whole inventory
            // rather than with one location.
            var inventoryItems = await mediator.Send(new Inventory.GetInventoryItems.Request(), cancellationToken);
            // Matches keep the order in which the inventory query returned them.
            return inventoryItems.Where(x => x.LocationId == request.LocationId).ToList();
        }
    }
}
