/*
 * Sign-in settings: authorize, token, revoke, introspection and logout endpoints, the callback
 * URL, and the client id, secret and scope.
 */
using System;

namespace Pelrolia.Field.Core.Authentication
{
    public interface IAuthenticationSettings
    {
        Uri AuthorizeEndpoint { get; set; }
        Uri CallbackUrl { get; set; }
        Uri LogoutEndpoint { get; set; }
        Uri TokenEndpoint { get; set; }
        Uri RevokeEndpoint { get; set; }
        Uri IntrospectionEndpoint { get; set; }
        string ClientId { get; set; }
        string ClientSecret { get; set; }
        string Scope { get; set; }
    }
}
