/*
 * Fetches the signed-in user's permissions from the permissions API with the current session token
 * and logs the full result as JSON before returning it. The request carries the
 * IMobileCachingBehavior and IResilientAction markers. The handler never reads Reset or Window, so
 * any effect they have comes from code outside this handler.
 */
using Fusillade;
using Pelrolia.Field.Core.Apis.Permissions;
using Pelrolia.Field.Core.Apis.Permissions.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Pelrolia.Field.Core.Permissions;

public static class GetPermissions
{
    public class Request : IRequest<PermissionsView>, IMobileCachingBehavior, IResilientAction
    {
        public bool Reset { get; set; }
        public DateTimeOffset? Window { get; set; }
    }

    public class Handler : IRequestHandler<Request, PermissionsView>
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

        public async Task<PermissionsView> Handle(Request request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Getting Permissions");

            var session = await _currentSession.Get(cancellationToken);
            // The client is built on each call, from the permission URL and the access token of
            // the session fetched just before.
            var permissionsApi = _apiFactory.Create<IPermissionsApi>(_apiDirectory.PermissionUrl, session.AccessToken, Priority.UserInitiated);

            var permissions = await permissionsApi.GetPermissions();
            // The whole permissions view is written at Information level, so it shows up in normal
            // logs.
            _logger.LogInformation("User Permissions: " + JsonConvert.SerializeObject(permissions));

            return permissions;
        }
    }
}
