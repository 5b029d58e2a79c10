/*
 * Fetches the technician's divisions from the division API through MediatR. The handler first
 * reads the current session, because its access token is needed to build the API client. It then
 * creates a Refit client for DivisionUrl at user-initiated Fusillade priority and returns the list
 * the server sends back. The request also carries the caching and resilience interfaces, so any
 * MediatR behaviours bound to those interfaces can wrap this call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fusillade;
using Pelrolia.Field.Core.Apis.Divisions;
using Pelrolia.Field.Core.Apis.Divisions.ViewModels;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;
using Refit;

namespace Pelrolia.Field.Core.Divisions;

public static class GetDivisions
{
    public class Request : IRequest<List<DivisionView>>, IMobileCachingBehavior, IResilientAction
    {
        public bool Reset { get; set; }
        public DateTimeOffset? Window { get; set; }
    }

    public class Handler : IRequestHandler<Request, List<DivisionView>>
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

        public async Task<List<DivisionView>> Handle(Request request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Getting Divisions");
            var session = await _currentSession.Get(cancellationToken);
            // A new client is built on each call, so it always uses the token from the session
            // that was just read rather than one held from an earlier request.
            var divisionApi = _apiFactory.Create<IDivisionApi>(_apiDirectory.DivisionUrl, session.AccessToken, Priority.UserInitiated);
            return await divisionApi.GetDivisions();
        }
    }
}
