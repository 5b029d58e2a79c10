/*
 * Sends a company switch for the signed-in user to the profile API. It logs the action at
 * Information level and the target company id at Debug level, then makes the call with the
 * session's access token. The command is marked IResilientAction, and the handler returns no
 * result.
 */
using Fusillade;
using Pelrolia.Field.Core.Apis.Profile;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Profile;

public static class SwitchCompany
{
    public class Command : IRequest, IResilientAction
    {
        public Guid CompanyId { get; set; }
        /// <summary>
        /// The company id is set through the constructor, so every command carries the target when
        /// it is sent.
        /// </summary>
        public Command(Guid companyId)
        {
            CompanyId = companyId;
        }

    }

    public class Handler : IRequestHandler<Command>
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

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Switch Company");
            // The id goes only to the Debug log, so Information-level logs show the switch without
            // the target.
            _logger.LogDebug($"Switching to company {command.CompanyId}");
            
            var session = await _session.Get(cancellationToken);
            var profileApi = _apiFactory.Create<IProfileApi>(_apiDirectory.ProfileApiUrl, session.AccessToken, Priority.UserInitiated);
            // An empty string is passed as the second argument. Nothing from the call is read, so
            // only an exception signals failure.
            await profileApi.SwitchCompanies(command.CompanyId, string.Empty);
        }
    }
}
