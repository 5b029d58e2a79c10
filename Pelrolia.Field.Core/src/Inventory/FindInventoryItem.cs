/*
 * Looks up one inventory item by tag id. It loads the whole item list through GetInventoryItems
 * and returns the first item whose TagId matches, or null when none does.
 */
using Pelrolia.Field.Core.Apis.Inventory.Views;
using MediatR;

namespace Pelrolia.Field.Core.Inventory;

public static class FindInventoryItem
{
    public class Request : IRequest<InventoryMapItem>
    {
        public Guid TagId { get; set; }

        public Request(Guid tagId)
        {
            TagId = tagId;
        }
    }

    public class Handler : IRequestHandler<Request, InventoryMapItem>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        public async Task<InventoryMapItem> Handle(Request request, CancellationToken cancellationToken)
        {
            var inventoryItems = await _mediator.Send(new GetInventoryItems.Request(), cancellationToken);

            // If several items share a tag id, only the first in list order is returned.
            return inventoryItems.FirstOrDefault(x => x.TagId == request.TagId);
        }
    }
}
