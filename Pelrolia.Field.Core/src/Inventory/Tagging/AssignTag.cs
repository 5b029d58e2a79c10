/*
 * Links a tag to an inventory item on the server, then mirrors the link in the locally cached
 * inventory list. Handle looks up the item through the mediator and marks it as tagged with the
 * new tag id. It then calls the tag API's AssociateAsset and finally sends
 * UpdateInventoryItemCache with the changed item.
 */
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Apis.Tag;
using Pelrolia.Field.Core.Apis.Tag.ViewModels;
using Pelrolia.Field.Core.Authentication;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Inventory.Tagging
{
    public static class AssignTag
    {
        public class Command : IRequest
        {
            public Guid TagId { get; set; }

            public Guid InventoryItemId { get; set; }
        }

        public class Handler : IRequestHandler<Command>
        {
            private readonly IMediator _mediator; 
            private readonly IMobileApiFactory _apiFactory;
            private readonly IApiDirectory _apiDirectory;
            private readonly ICurrentSession _currentSession;
            private readonly ILogger<Handler> _logger;

            public Handler(IMobileApiFactory apiFactory,
                IApiDirectory apiDirectory,
                ICurrentSession currentSession,
                ILogger<Handler> logger,
                IMediator mediator)
            {
                _apiFactory = apiFactory;
                _apiDirectory = apiDirectory;
                _currentSession = currentSession;
                _logger = logger;
                _mediator = mediator;
            }

            public async Task Handle(Command request, CancellationToken cancellationToken)
            {
                var session = await _currentSession.Get(cancellationToken);

                var api = _apiFactory.Create<ITagApi>(_apiDirectory.TagApiUrl, session.AccessToken);

                var item = await _mediator.Send(new GetInventoryItem.Request(request.InventoryItemId), cancellationToken);

                // These changes exist only on the fetched object until the cache update below
                // stores it.
                item.TagId = request.TagId;
                item.IsTagged = true;

                await api.AssociateAsset(new AssociateAssetTagCommand
                {
                    AssetId = request.InventoryItemId,
                    TagId = request.TagId
                });

                // Runs only after AssociateAsset returns without throwing, so a failed association
                // leaves the cache untouched. The update has no effect when no inventory list is
                // cached.
                await _mediator.Send(new UpdateInventoryItemCache.Request(item), cancellationToken);
            }
        }
    }
}
