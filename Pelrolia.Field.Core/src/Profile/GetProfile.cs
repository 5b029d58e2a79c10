/*
 * Fetches the current user's profile from the profile API using the session's access token. Before
 * returning the profile, it sets IsInternal based on the user name. The request has the same Reset
 * and Window members and marker interfaces as the other cached requests, and this handler reads
 * neither member.
 */
using Fusillade;
using Pelrolia.Field.Core.Apis.Profile.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;
using Refit;

namespace Pelrolia.Field.Core.Profile;

public static class GetProfile
{
    public class Request : IRequest<ProfileView>, IMobileCachingBehavior, IResilientAction
    {
        public bool Reset { get; set; }
        public DateTimeOffset? Window { get; set; }
    }

    public class Handler : IRequestHandler<Request, ProfileView>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _session;
        private readonly ILogger<Handler> _logger;

        public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession session, ILogger<Handler> logger)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _session = session;
            _logger = logger;
        }

        public async Task<ProfileView> Handle(Request request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Getting Profile");
            
            var session = await _session.Get(cancellationToken);
            // The API client is created for each request with UserInitiated priority.
            var profileApi = _apiFactory.Create<Apis.Profile.IProfileApi>(_apiDirectory.ProfileApiUrl, session.AccessToken, Priority.UserInitiated);
            
            var view = await profileApi.GetProfile();
            // IsInternal is true when the user name contains any of the three listed staff domains
            // as a case-sensitive substring. For example, a name ending in the first domain gives
            // true, and any other name gives false.
            view.IsInternal = view.UserName.Contains("@staff-one.example") || view.UserName.Contains("@staff-two.example") || view.UserName.Contains("@staff-three.example");

            return view;
        }
    }
}
