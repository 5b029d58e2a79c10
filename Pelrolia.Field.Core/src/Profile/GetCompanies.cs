/*
 * Fetches the profile companies available to the current session through a MediatR request
 * handler. Handle reads the session to get its access token, builds an IProfileApi client against
 * the directory's profile URL at Fusillade's user-initiated priority, and returns the API's
 * response unchanged.
 */
using Fusillade;
using Pelrolia.Field.Core.Apis.Profile;
using Pelrolia.Field.Core.Apis.Profile.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Profile;

public static class GetCompanies
{
    /// <summary>
    /// Handler never reads Reset or Window.
    /// </summary>
    public class Request : IRequest<ProfileCompanyResponse>, IMobileCachingBehavior, IResilientAction
    {
        public bool Reset { get; set; }
        public DateTimeOffset? Window { get; set; }
    };
    
    public class Handler(
        IMobileApiFactory apiFactory,
        IApiDirectory apiDirectory,
        ICurrentSession session,
        ILogger<Handler> logger)
        : IRequestHandler<Request, ProfileCompanyResponse>
    {
        private readonly IMobileApiFactory _apiFactory = apiFactory;
        private readonly IApiDirectory _apiDirectory = apiDirectory;
        private readonly ICurrentSession _session = session;
        private readonly ILogger<Handler> _logger = logger;

        public async Task<ProfileCompanyResponse> Handle(Request request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Getting Companies");

            // The session has to be fetched first because its access token authorises the client
            // created below.
            var session = await _session.Get(cancellationToken);

            var api = _apiFactory.Create<IProfileApi>(_apiDirectory.ProfileApiUrl, session.AccessToken, Priority.UserInitiated);

            return await api.GetCompanies();
        }
    }
}
