// Stands in for the phone's browser sign-in behind MAUI Essentials' WebAuthenticator: it requests the authorize
// address without following the redirect; a redirect to the app's callback address is the browser coming back
// to the app, answered with the callback's parameters. Anything else is a sign-in the user cancelled.
using System.Web;
using Microsoft.Maui.Authentication;

namespace Pelrolia.Field.Device;

internal sealed class PhoneWebAuthenticator : IWebAuthenticator
{
    public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions) =>
        AuthenticateAsync(webAuthenticatorOptions, CancellationToken.None);

    public async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions, CancellationToken cancellationToken)
    {
        var url = webAuthenticatorOptions.Url ?? throw new ArgumentException("No authorize address.", nameof(webAuthenticatorOptions));
        var callback = webAuthenticatorOptions.CallbackUrl ?? throw new ArgumentException("No callback address.", nameof(webAuthenticatorOptions));
        if (!PhoneDevice.HasNetwork) throw Cancelled("the browser had no network");

        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        HttpResponseMessage response;
        try
        {
            response = await http.GetAsync(url, cancellationToken);
        }
        catch (HttpRequestException e)
        {
            throw Cancelled($"the browser could not reach {url} ({e.Message})");
        }

        using (response)
        {
            var location = response.Headers.Location is { } target ? (target.IsAbsoluteUri ? target : new Uri(url, target)) : null;
            if (location is null || !location.AbsoluteUri.StartsWith(callback.AbsoluteUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                throw Cancelled($"the browser was not sent back to {callback} (HTTP {(int)response.StatusCode}, Location {location})");

            var parameters = new Dictionary<string, string>();
            foreach (var part in new[] { location.Query.TrimStart('?'), location.Fragment.TrimStart('#') })
            {
                var query = HttpUtility.ParseQueryString(part);
                foreach (var key in query.AllKeys.OfType<string>()) parameters[key] = query[key] ?? "";
            }

            return new WebAuthenticatorResult(parameters);
        }
    }

    private static TaskCanceledException Cancelled(string why) => new($"Sign-in cancelled: {why}.");
}
