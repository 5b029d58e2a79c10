/*
 * Runs when the app goes to sleep. A cached "request-photo" flag decides whether to log the
 * pending TaskExecutionDirtyItem cache entries and the file listing as one JSON message and then
 * send a BackupCache request. The flag is removed after that step, whichever branch ran. Any
 * exception from the cache, serialisation or backup is caught and logged as a warning, so shutdown
 * is never interrupted.
 */
using Pelrolia.Field.Core.Cache;
using MediatR;

namespace Pelrolia.Field.Core.Logs;

using System.Reactive.Linq;
using Akavache;
using Apis.Execution.Views;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

public static class LogAppShutdown
{
    public class Request : IRequest
    {
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly ILogger<Handler> _logger;
        private readonly IMediator _mediator;


        public Handler(ILogger<Handler> logger, IMediator mediator)
        {
            _logger = logger;
            _mediator = mediator;
        }

        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            try
            {
                // GetOrCreateObject stores and returns false when the key is missing, so a missing
                // flag counts as false and the logging and backup branch runs; only a stored true
                // skips it.
                var existing = await BlobCache.LocalMachine.GetOrCreateObject("request-photo", () => false);

                if (!existing)
                {
                    _logger.LogInformation("Application Sleeping");

                    var items = await BlobCache.LocalMachine.GetAllObjects<TaskExecutionDirtyItem>();

                    var file = DirectoryHelpers.GetAllFiles();

                    var obj = new { currentItems = items, files = file};
                    _logger.LogInformation(JsonConvert.SerializeObject(obj));

                    await _mediator.Send(new BackupCache.Request(), cancellationToken);
                }

                // The flag is cleared so the next sleep takes the logging branch again unless the
                // flag is set anew.
                await BlobCache.LocalMachine.Invalidate("request-photo");
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Could not capture mutable items");
            }

        }
    }
}
