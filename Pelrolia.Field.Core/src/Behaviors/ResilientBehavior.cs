/*
 * Wraps each MediatR request that implements IResilientAction in a Polly retry policy, built fresh
 * on every call. Network errors, timeouts, cancellations the caller did not request, and API
 * errors with status 408 or 500 and above are retried up to four times. Any other exception, or a
 * fifth failure, reaches the caller unchanged. Before each retry it logs the failure. It switches
 * the connectivity service to spotty service mode on every retried failure except responses 500,
 * 502 and 503.
 */
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;
using Polly;
using Refit;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Behaviors;

public class ResilientBehavior<TRequest, TResponse> 
    : IPipelineBehavior<TRequest, TResponse> where TRequest : IResilientAction
{
    private readonly ILogger<ResilientBehavior<TRequest, TResponse>> _logger;
    private readonly IConnectivityService _connectivityService;
    private readonly ICurrentSession _currentSession;

    public ResilientBehavior(ILogger<ResilientBehavior<TRequest, TResponse>> logger, IConnectivityService connectivityService, ICurrentSession currentSession)
    {
        _logger = logger;
        _connectivityService = connectivityService;
        _currentSession = currentSession;
    }

    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        // Waits before each retry are 2 raised to the attempt number, in seconds: 2, 4, 8 and 16,
        // about 30 seconds in all. Each retry calls next() again, so later behaviors and the
        // handler rerun in full and must cope with repeats.
        var retryPolicy = Policy
            .Handle<WebException>()
            .Or<ApiException>(ex => ex.StatusCode >= HttpStatusCode.InternalServerError || ex.StatusCode == HttpStatusCode.RequestTimeout)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>(ex => !cancellationToken.IsCancellationRequested)
            .Or<TimeoutException>()
            .WaitAndRetryAsync(4, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                (exception, wait, retryCount, context) =>
                {
                    // retryCount starts at 1 and matches the attempt number used to work out the
                    // wait.
                    _logger.LogWarning(exception, $"Retry #{retryCount} for {request.GetType().Name}. " +
                                         $"Exception: {exception.Message}, InnerException: {exception.InnerException?.Message}");

                    // Only set to spotty mode if condition warrants it
                    switch (exception)
                    {
                        case ApiException e:
                            switch (e.StatusCode)
                            {
                                case HttpStatusCode.Unauthorized:
                                    _logger.LogError(exception, "Unauthorized. Clearing session and exiting.");
                                    _currentSession.Clear();
                                    throw new OperationCanceledException("User has invalid session.");   
                                // These three statuses are treated as server-side faults, so
                                // retries continue and the connectivity mode is left as it was.
                                case HttpStatusCode.InternalServerError:
                                case HttpStatusCode.BadGateway:
                                case HttpStatusCode.ServiceUnavailable:
                                    _logger.LogError(exception, $"Server issue during retry #{retryCount}. Likely a transient error.");
                                    break; // Dont set set to spotty service
                                // Statuses that pass the policy filter and reach here are 408 and
                                // any code of 500 or above other than the three above; for
                                // example, 504 sets spotty mode.
                                default:
                                    _logger.LogWarning(exception, $"API Exception {e.StatusCode}. Potential transient error.");
                                    _connectivityService.SetToSpottyServiceMode();
                                    break; // Set spotty service as its ambiguous
                            }
                            break;

                        // Transport-level failures always set spotty mode before the next try.
                        case HttpRequestException _:
                        case WebException _:
                        case TimeoutException _:
                            _logger.LogWarning(exception, "Network issue detected, setting to spotty service mode.");
                            _connectivityService.SetToSpottyServiceMode();
                            break;

                        // Handle TaskCanceledException resulting from a timeout
                        case TaskCanceledException _ when cancellationToken.IsCancellationRequested == false:
                            // The guard repeats the policy's check that the caller's own token is
                            // not cancelled, so this cancellation came from elsewhere, such as an
                            // HttpClient timeout.
                            _logger.LogWarning("Task was canceled likely due to timeout, retrying...");
                            _connectivityService.SetToSpottyServiceMode();
                            break;
                    }
                });

        // Execute the request within the retry policy
        return await retryPolicy.ExecuteAsync(async () => await next());
    }
}
