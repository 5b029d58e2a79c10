using System;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Pelrolia.Field.Core.Authentication;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Cache;

/// <summary>
/// Fetches again from the server everything the app caches, then stamps "Last_Cache" with the
/// time. Only the cached copies of server data are replaced: the device's unsent work
/// (Task_Execution_* items, start-actions and the offline queues) stays.
/// </summary>
public static class ResetCache
{
    public class Request : IRequest
    {
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly IMediator _mediator;
        private readonly ILogger<Handler> _logger;
        private readonly ICurrentSession _currentSession;

        public Handler(IMediator mediator, ILogger<Handler> logger, ICurrentSession currentSession)
        {
            _mediator = mediator;
            _logger = logger;
            _currentSession = currentSession;
        }

        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            // Nothing to fetch until someone has signed in.
            if (await _currentSession.Get(cancellationToken) is null)
            {
                return;
            }

            try
            {
                _logger.LogInformation("RESET CACHE | Fetching cached data from the server");

                // Profile and permissions come first: the task query is filtered by the access
                // groups of the permissions.
                await _mediator.Send(new Profile.GetProfile.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Permissions.GetPermissions.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Areas.GetAreas.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Divisions.GetDivisions.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Anchors.GetAnchors.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Templates.GetAdhocTemplates.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Tasks.FieldTasks.GetTasks.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Execution.GetExecutionItems.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Inventory.GetInventoryItems.Request { Reset = true }, cancellationToken);
                await _mediator.Send(new Locations.GetLocations.Request { Reset = true }, cancellationToken);

                await BlobCache.LocalMachine.InsertObject("Last_Cache", DateTimeOffset.Now);

                _logger.LogInformation("RESET CACHE | COMPLETED");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "** RESET CACHE | ERROR");
            }
        }
    }
}
