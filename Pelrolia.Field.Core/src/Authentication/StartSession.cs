/*
 * Handle builds the authorize address with a fresh random state and awaits the authenticator's
 * result. It then takes the code from the result's properties and posts it to the token endpoint
 * through a client from IMobileApiFactory. The access token read from the reply is handed to
 * ICurrentSession. Each step needs the previous step's output, and one of the three caught
 * exception types at any step ends the call with false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Pelrolia.Field.Core.Apis.Services;

namespace Pelrolia.Field.Core.Authentication;

/// <summary>
/// Signs the user in with the authorization-code flow the settings describe: the browser part
/// through IAuthenticator, then the code traded for an access token, which becomes the current
/// session. Answers false, storing nothing, when the sign-in is cancelled or fails.
/// </summary>
public static class StartSession
{
    public class Command : IRequest<bool>
    {
    }

    public class Handler : IRequestHandler<Command, bool>
    {
        private readonly IAuthenticationSettings _settings;
        private readonly IAuthenticator _authenticator;
        private readonly ICurrentSession _currentSession;
        private readonly IMobileApiFactory _apiFactory;
        private readonly ILogger<Handler> _logger;

        public Handler(IAuthenticationSettings settings, IAuthenticator authenticator, ICurrentSession currentSession,
            IMobileApiFactory apiFactory, ILogger<Handler> logger)
        {
            _settings = settings;
            _authenticator = authenticator;
            _currentSession = currentSession;
            _apiFactory = apiFactory;
            _logger = logger;
        }

        public async Task<bool> Handle(Command command, CancellationToken cancellationToken)
        {
            try
            {
                // Format "N" gives 32 hex digits without hyphens, so it needs no escaping in the
                // address. A result that echoes a different state is rejected below.
                var state = Guid.NewGuid().ToString("N");
                // The query is appended after a literal "?", so AuthorizeEndpoint must not carry a
                // query of its own; client id, callback and scope are escaped because they may
                // hold reserved characters.
                var authorizeUrl = new Uri(_settings.AuthorizeEndpoint +
                    $"?response_type=code&client_id={Uri.EscapeDataString(_settings.ClientId)}" +
                    $"&redirect_uri={Uri.EscapeDataString(_settings.CallbackUrl.ToString())}" +
                    $"&scope={Uri.EscapeDataString(_settings.Scope)}&state={state}");

                var result = await _authenticator.Authenticate(authorizeUrl, _settings.CallbackUrl);

                // A missing code and a state that differs from the one sent both end here with
                // false, before anything is stored.
                if (!result.Properties.TryGetValue("code", out var code) ||
                    (result.Properties.TryGetValue("state", out var returnedState) && returnedState != state))
                {
                    _logger.LogWarning("Sign-in returned no code");
                    return false;
                }

                // The using declaration disposes the client when the try block ends, on success or
                // on a throw.
                using var client = _apiFactory.Create();
                var response = await client.PostAsync(_settings.TokenEndpoint, new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "authorization_code",
                    ["code"] = code,
                    ["redirect_uri"] = _settings.CallbackUrl.ToString(),
                    ["client_id"] = _settings.ClientId,
                    ["client_secret"] = _settings.ClientSecret
                }), cancellationToken);
                // A non-success status throws HttpRequestException, which the filter below turns
                // into false with no session set.
                response.EnsureSuccessStatusCode();

                var token = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
                // The session is set only after the token reply has been read and parsed.
                _currentSession.Set(new Session { AccessToken = (string)token["access_token"] });

                _logger.LogInformation("Session started");
                return true;
            }
            catch (Exception e) when (e is TaskCanceledException or HttpRequestException or InvalidOperationException)
            {
                // TaskCanceledException covers the cancellation token and request timeouts;
                // exceptions of any other type are not caught here and reach the caller.
                _logger.LogWarning(e, "Sign-in cancelled or failed");
                return false;
            }
        }
    }
}
