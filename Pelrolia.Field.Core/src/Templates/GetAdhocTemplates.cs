/*
 * Fetches the full list of ad hoc task templates from the template API. The handler reads the
 * current session and builds an ITemplateApi client at the directory's TemplateUrl with the
 * session's access token. It then returns whatever the API call yields. GetAdhocTemplate uses this
 * list to pick single templates by id.
 */
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Apis.Templates;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Templates;

public static class GetAdhocTemplates
{
    /// <summary>
    /// Reset and Window belong to IMobileCachingBehavior; Handle reads neither, so each request
    /// that reaches it goes to the API.
    /// </summary>
    public class Request : IRequest<List<TaskTemplate>>, IMobileCachingBehavior, IResilientAction
    {
        public bool                Reset  { get; set; }
        public DateTimeOffset?     Window { get; set; }
    }

    public class Handler : IRequestHandler<Request, List<TaskTemplate>>
    {
        private readonly IMobileApiFactory       _apiFactory;
        private readonly IApiDirectory           _apiDirectory;
        private readonly ICurrentSession         _currentSession;
        private readonly ILogger<Handler>        _logger;

        public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession currentSession, ILogger<Handler> logger)
        {
            _apiFactory       = apiFactory;
            _apiDirectory     = apiDirectory;
            _currentSession   = currentSession;
            _logger           = logger;
        }

        public async Task<List<TaskTemplate>> Handle(Request request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Getting Adhoc Task Templates");

            // The session is fetched before the client is built because the client needs its
            // access token.
            var session = await _currentSession.Get(cancellationToken);

            var templateApi = _apiFactory.Create<ITemplateApi>(_apiDirectory.TemplateUrl, session.AccessToken);
                
            return await templateApi.GetAdhocTemplates();
        }
    }
}
