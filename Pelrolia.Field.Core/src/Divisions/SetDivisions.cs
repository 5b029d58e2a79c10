/*
 * Sends the chosen division ids to the server so the technician is assigned to them. The handler
 * reads the current session for its access token and builds a division API client at
 * user-initiated priority. It then posts an AssignTechnicianDivisionsCommand whose Divisions list
 * is the command's Ids. The command is marked IResilientAction, so any behaviour bound to that
 * interface can wrap the call.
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
using Newtonsoft.Json;
using Refit;

namespace Pelrolia.Field.Core.Divisions;

public static class SetDivisions
{
    public class Command : IRequest, IResilientAction
    {
        /// <summary>
        /// The list is passed on as given; this handler does not check it for null, empty or
        /// duplicate ids.
        /// </summary>
        public List<Guid> Ids { get; set; }

        public Command(List<Guid> ids)
        {
            Ids = ids;
        }
    }

    public class Handler : IRequestHandler<Command>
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

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            // The whole command, including every id, is serialized into the debug log before any
            // network call.
            _logger.LogDebug("Upserting Technician Divisions " + JsonConvert.SerializeObject(command));
            var session = await _currentSession.Get(cancellationToken);
            var divisionApi = _apiFactory.Create<IDivisionApi>(_apiDirectory.DivisionUrl, session.AccessToken, Priority.UserInitiated);
            await divisionApi.AssignDivisions(new AssignTechnicianDivisionsCommand
            {
                Divisions = command.Ids
            });
        }
    }
}
