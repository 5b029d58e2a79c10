/*
 * Fetches the comments for one inventory item. Handle reads the current session, builds an
 * inventory API client from the directory's inventory URL and the session's access token at
 * user-initiated priority, and returns the list the API gives for the item id. The request
 * implements IResilientAction, which the handler itself does not use.
 */
using Pelrolia.Field.Core.Apis.Inventory;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Inventory;

public static class GetComments
{
    public class Request : IRequest<List<InventoryItemCommentView>>, IResilientAction
    {
        /// <summary>
        /// Get-only, so the item id is fixed once the constructor has set it.
        /// </summary>
        public Guid Id { get; }

        public Request(Guid id)
        {
            Id = id;
        }
    }

    public class Handler : IRequestHandler<Request, List<InventoryItemCommentView>>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;
        private readonly ILogger<Handler> _logger;

        public Handler(IMobileApiFactory apiFactory, 
            IApiDirectory apiDirectory,
            ICurrentSession currentSession, 
            ILogger<Handler> logger)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
            _logger = logger;
        }
        
        public async Task<List<InventoryItemCommentView>> Handle(Request request, CancellationToken cancellationToken)
        {
            // The item id is logged at debug level only, before any network work starts.
            _logger.LogDebug($"Getting Inventory {request.Id} Comments");
            
            // A new client is created on every call, so a changed token takes effect on the next
            // request.
            var session = await _currentSession.Get(cancellationToken);
            return await _apiFactory
                .Create<IInventoryApi>(_apiDirectory.InventoryApiUrl, session.AccessToken, Fusillade.Priority.UserInitiated)
                .GetComments(request.Id);
        }
    }
}
