/*
 * Looks up one inventory item by its own id. It loads the full item list through GetInventoryItems
 * and returns the first item whose Id matches, or null when there is none.
 */
using Pelrolia.Field.Core.Apis.Inventory.Views;
using MediatR;

namespace Pelrolia.Field.Core.Inventory;

public static class GetInventoryItem
{
    public class Request : IRequest<InventoryMapItem>
    {
        public Guid Id { get; }

        public Request(Guid id)
        {
            Id = id;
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

            // Matches on Id, whereas FindInventoryItem matches on TagId.
            return inventoryItems.FirstOrDefault(x => x.Id == request.Id);
        }
    }
}
