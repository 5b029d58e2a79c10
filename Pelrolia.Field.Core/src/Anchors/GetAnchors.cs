/*
 * Fetches the list of available anchors for the signed-in user. The handler reads the current
 * session, builds a typed IAnchorApi client at the directory's AnchorApiUrl with the session's
 * access token, and returns the result of GET /available.
 */
using MediatR;
using Pelrolia.Field.Core.Apis.Anchors;
using Pelrolia.Field.Core.Apis.Anchors.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Microsoft.Extensions.Logging;
using Fusillade;

namespace Pelrolia.Field.Core.Anchors
{
    public static class GetAnchors
    {
        /// <summary>
        /// Reset and Window exist to satisfy IMobileCachingBehavior; Handle never reads them, so
        /// they matter only to code that consumes that interface.
        /// </summary>
        public class Request : IRequest<List<AnchorView>>, IMobileCachingBehavior, IResilientAction
        {
            public bool Reset {get; set;}
            public DateTimeOffset? Window {get; set;}
        }

        public class Handler : IRequestHandler<Request, List<AnchorView>>
        {
            private readonly IMobileApiFactory _apiFactory;
            private readonly IApiDirectory _apiDirectory;
            private readonly ICurrentSession _currentSession;
            private readonly ILogger<Handler> _logger;

            public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession currentSession, ILogger<Handler> logger)
            {
                _apiFactory = apiFactory;
                _apiDirectory = apiDirectory;
                _currentSession = currentSession;
                _logger = logger;
            }

            public async Task<List<AnchorView>> Handle(Request request, CancellationToken cancellationToken)
            {
                _logger.LogInformation("Getting Anchors");
                // The session must be fetched first because its access token authorizes the client
                // built next.
                var session = await _currentSession.Get(cancellationToken);
                return await _apiFactory.Create<IAnchorApi>(_apiDirectory.AnchorApiUrl, session.AccessToken, Priority.UserInitiated).Get();
            }
        }
    }
}
