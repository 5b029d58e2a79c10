/*
 * Fetches the areas assigned to the current technician. The handler reads the session, builds an
 * IAreaApi client at the directory's AreaUrl with the session's access token, and returns the
 * result of GET /technician/assigned.
 */
using MediatR;
using Pelrolia.Field.Core.Apis.Areas.ViewModels;
using Pelrolia.Field.Core.Apis.Areas;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Fusillade;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Areas
{
    public static class GetAreas
    {
        /// <summary>
        /// Reset and Window satisfy IMobileCachingBehavior; Handle ignores them.
        /// </summary>
        public class Request : IRequest<List<AreaView>>, IMobileCachingBehavior, IResilientAction
        {
            public bool Reset {get; set;}
            public DateTimeOffset? Window {get; set;}
        }

        /// <summary>
        /// The primary-constructor parameters are captured into the readonly fields below, the same
        /// wiring GetAnchors.Handler does with an explicit constructor.
        /// </summary>
        public class Handler(
            IMobileApiFactory apiFactory,
            IApiDirectory apiDirectory,
            ICurrentSession currentSession,
            ILogger<Handler> logger) : IRequestHandler<Request, List<AreaView>>
        {
            private readonly IMobileApiFactory _apiFactory = apiFactory;
            private readonly IApiDirectory _apiDirectory = apiDirectory;
            private readonly ICurrentSession _currentSession = currentSession;
            private readonly ILogger<Handler> _logger = logger;

            public async Task<List<AreaView>> Handle(Request request, CancellationToken cancellationToken)
            {
                _logger.LogInformation("Getting Areas");
                // The session comes first because its access token authorizes the client.
                var session = await _currentSession.Get(cancellationToken);
                return await _apiFactory.Create<IAreaApi>(_apiDirectory.AreaUrl, session.AccessToken, Priority.UserInitiated).GetAreas();
            }
        }
    }
}
