/*
 * Hands sign-in to MAUI's WebAuthenticator, which opens the url and completes when the callback
 * url is reached.
 */
using Microsoft.Maui.Authentication;
using System;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Authentication;

public class Authenticator : IAuthenticator
{
    public Task<WebAuthenticatorResult> Authenticate(Uri url, Uri callbackUrl)
    {
        return WebAuthenticator.AuthenticateAsync(url, callbackUrl);
    }
}
