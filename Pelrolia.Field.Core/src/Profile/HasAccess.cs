/*
 * Reports whether the user has access to one fixed package. It asks the profile API when online
 * and returns true without a call when offline. It needs the session token only on the online
 * path. The request is marked IResilientAction and carries no data.
 */
using Fusillade;
using Pelrolia.Field.Core.Apis.Profile;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Profile;

public static class HasAccess
{
    public class Request : IRequest<bool>, IResilientAction
    {
    }

    public class Handler : IRequestHandler<Request, bool>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _session;
        private readonly IConnectivityService _connectivityService;
        /// <summary>
        /// The id is parsed once per handler instance and sent unchanged with every access check.
        /// </summary>
        private readonly Guid _packageId = Guid.Parse("30c4e957-3856-4312-9eb8-7d11ee1ccd56");

        public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession session, IConnectivityService connectivityService)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _session = session;
            _connectivityService = connectivityService;
        }

        public async Task<bool> Handle(Request request, CancellationToken cancellationToken)
        {
            if (!_connectivityService.IsConnected())
            {
                // Offline users are let through, so the access check is skipped rather than
                // failed.
                return true;
            }

            var session = await _session.Get(cancellationToken);
            var profileApi = _apiFactory.Create<IProfileApi>(_apiDirectory.ProfileApiUrl, session.AccessToken, Priority.UserInitiated);
            // A null response or a HasAccess that is not true both give false.
            return (await profileApi.HasAccess(_packageId))?.HasAccess == true;
        }
    }
}
