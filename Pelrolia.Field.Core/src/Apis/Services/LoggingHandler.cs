/*
 * Sits in an HttpClient handler chain and passes each request to the inner handler unchanged. It
 * returns that handler's response exactly as received. Around the call it runs a stopwatch and
 * builds a text record of the request, the response and the elapsed milliseconds.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Apis.Services;

public class LoggingHandler : DelegatingHandler
{
    private readonly ILogger _logger;

    public LoggingHandler(ILogger logger, HttpMessageHandler innerHandler)
        : base(innerHandler) => _logger = logger;

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var log = new StringBuilder();
        var watch = new Stopwatch();
        watch.Start();

        log.Append("Command:");
        log.Append(request!.ToString());

        log.ToString();

        // If the inner handler throws, the exception propagates, and the response text and timing
        // steps are skipped.
        var response = await base.SendAsync(request, cancellationToken);

        log.AppendLine("Response:");
        log.Append(response.ToString());

        watch.Stop();

        // The elapsed time covers the whole inner call, so a request answered after 1.2 seconds
        // records 1200 ms.
        log.AppendLine($"Execution Time: {watch.ElapsedMilliseconds} ms");
        log.ToString();

        return response;
    }
}
