/*
 * Fetches the content list for one inventory item. Handle reads the current session, creates an
 * inventory API client from the directory's inventory URL and the session's access token at
 * user-initiated priority, and returns what the API gives for the item id. Unlike GetComments,
 * nothing is logged.
 */
using Pelrolia.Field.Core.Apis.Inventory;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;

namespace Pelrolia.Field.Core.Inventory;

public static class GetContent
{
    public class Request : IRequest<List<InventoryItemContentView>>, IResilientAction
    {
        /// <summary>
        /// Get-only; the constructor sets it once.
        /// </summary>
        public Guid Id { get; }

        public Request(Guid id)
        {
            Id = id;
        }
    }

    public class Handler : IRequestHandler<Request, List<InventoryItemContentView>>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;

        public Handler(IMobileApiFactory apiFactory, 
            IApiDirectory apiDirectory, 
            ICurrentSession currentSession)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
        }
        
        public async Task<List<InventoryItemContentView>> Handle(Request request, CancellationToken cancellationToken)
        {
            // The session is read per call, so each request uses the token current at that time.
            var session = await _currentSession.Get(cancellationToken);
            return await _apiFactory
                .Create<IInventoryApi>(_apiDirectory.InventoryApiUrl, session.AccessToken, Fusillade.Priority.UserInitiated)
                .GetContent(request.Id);
        }
    }
}
