/*
 * Serves MediatR requests from the Akavache local-machine cache and runs the real handler only
 * when the cache misses, or when a reset is requested while connected. A reset invalidates the
 * entry, runs the handler and stores the fresh response. A miss while offline returns the default
 * response without calling the handler. Stored entries expire at the request's Window or, when
 * that is null, 24 hours from now.
 */
using Akavache;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Behaviors
{
    public class MobileCacheBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
     where TRequest : IMobileCachingBehavior, IRequest<TResponse>
    {
        private readonly IConnectivityService _connectivityService;
        private readonly ILogger<MobileCacheBehavior<TRequest, TResponse>> _logger;

        public MobileCacheBehavior(IConnectivityService connectivityService,
            ILogger<MobileCacheBehavior<TRequest, TResponse>> logger)
        {
            _connectivityService = connectivityService;
            _logger = logger;
        }
        public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
        {
            var blobCache = BlobCache.LocalMachine;
            // The key is the runtime type name, so every instance of one request type shares a
            // single cache entry whatever its property values are.
            var requestName = request.GetType().FullName;

            // Check ForceRefresh
            if (request.Reset && _connectivityService.IsConnected())
            {
                _logger.LogInformation("Resetting and Fetching new " + requestName);

                var response = await next();

                await blobCache.Invalidate(requestName);
                await blobCache.InsertObject(requestName,
                    response, request.Window ?? DateTimeOffset.Now.AddHours(24));

                return response!;
            }

            try
            {
                // Akavache reports a missing key as a KeyNotFoundException, which sends control to
                // the catch below.
                var response = await blobCache.GetObject<TResponse>(requestName).FirstOrDefaultAsync();

                return response!;

            }
            catch (KeyNotFoundException)
            {
                if (!_connectivityService.IsConnected())
                {
                    _logger.LogInformation("Cannot fetch " + requestName +
                        " the app is in offline mode and the cache is empty");

                    return default(TResponse)!;
                }

                var response = await next();

                await blobCache.InsertObject(requestName,
                    response, request.Window ?? DateTimeOffset.Now.AddHours(24));

                return response;
            }
        }
    }
}
