/*
 * Sends the current technician's area assignment to the area service. The command carries the
 * chosen area ids; the handler logs it as JSON, reads the session, and posts the ids wrapped in an
 * AssignTechnicianAreasCommand using the session's access token.
 */
using MediatR;
using Newtonsoft.Json;
using Pelrolia.Field.Core.Apis.Areas.ViewModels;
using Pelrolia.Field.Core.Apis.Areas;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Fusillade;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Areas
{
    public static class SetAreas
    {
        /// <summary>
        /// Implements IResilientAction but, unlike GetAreas.Request, not IMobileCachingBehavior.
        /// </summary>
        public class Command : IRequest, IResilientAction
        {
            public List<Guid> AreaIds { get; set; }

            /// <summary>
            /// The list is stored as given, not copied, so later changes the caller makes to it
            /// show up in the command.
            /// </summary>
            public Command(List<Guid> ids)
            {
                AreaIds = ids;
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
                // Serializes the whole command, so the log line grows with the number of area ids.
                _logger.LogInformation($"Upserting Technician Areas {JsonConvert.SerializeObject(command)}");
                var session = await _currentSession.Get(cancellationToken);
                await _apiFactory.Create<IAreaApi>(_apiDirectory.AreaUrl, session.AccessToken, Priority.UserInitiated).AssignAreas(new AssignTechnicianAreasCommand
                {
                    Areas = command.AreaIds
                });
            }
        }
    }
}
