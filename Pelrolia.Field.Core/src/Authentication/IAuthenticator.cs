/*
 * Authenticates against url with callbackUrl, returning MAUI's WebAuthenticatorResult.
 */
using Microsoft.Maui.Authentication;

namespace Pelrolia.Field.Core.Authentication
{
    public interface IAuthenticator
    {
        Task<WebAuthenticatorResult> Authenticate(Uri url, Uri callbackUrl);
    }
}
