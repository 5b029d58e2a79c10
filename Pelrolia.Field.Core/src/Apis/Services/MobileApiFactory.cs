/*
 * Builds HTTP clients in two ways, each call returning a new client. Create<T> returns a Refit
 * implementation of the API interface T over a fresh HttpClient set to the given base address,
 * with Newtonsoft handling JSON bodies. Create(priority) returns a plain HttpClient whose requests
 * pass through a native handler wrapped in a Fusillade rate limiter at that priority. That client
 * gets no base address and no Authorization header.
 */
using Fusillade;
using Microsoft.Extensions.Logging;
using ModernHttpClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Refit;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Pelrolia.Field.Core.Apis.Services;

public class MobileApiFactory : IMobileApiFactory
{
    private readonly ILogger<MobileApiFactory> _logger;

    public MobileApiFactory(ILogger<MobileApiFactory> logger)
    {
        _logger = logger;
    }

    public T Create<T>(Uri baseApiUri, string accessToken, Priority priority = Priority.UserInitiated)
    {
        var httpClient = new HttpClient
        {
            BaseAddress = baseApiUri,
        };

        // A null or empty token leaves the Authorization header off, so requests go out
        // unauthenticated instead of failing here.
        if(string.IsNullOrEmpty(accessToken) == false)
        {
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }
        
        // Camel-case naming maps a property such as AccessGroups to accessGroups in both request
        // and response JSON.
        var refitSettings = new RefitSettings
        {
            ContentSerializer = new NewtonsoftJsonContentSerializer(
                new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver() 
                })
        };

        return RestService.For<T>(httpClient, refitSettings);
    }

    public HttpClient Create(Priority priority = Priority.UserInitiated)
    {
        // Create a Fusillade handler that wraps the native HTTP handler.
        var nativeHandler = new NativeMessageHandler();
        var rateLimitedHandler = new RateLimitedHttpMessageHandler(nativeHandler, priority);

        // Create an HttpClient using the Fusillade handler.
        return new HttpClient(rateLimitedHandler);
    }
}
