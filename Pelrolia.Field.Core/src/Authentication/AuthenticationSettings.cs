/*
 * Holds sign-in client settings: the authorize, token, revoke, introspection and logout endpoints,
 * the callback address, client id, client secret and scope. Every value is nullable and unset by
 * default.
 */
using System;
using static System.String;


namespace Pelrolia.Field.Core.Authentication;

public class AuthenticationSettings : IAuthenticationSettings
{   
    public Uri? AuthorizeEndpoint { get; set; }
    public Uri? CallbackUrl { get; set; }
    public Uri? TokenEndpoint { get; set; }
    public Uri? RevokeEndpoint { get; set; }
    public Uri? IntrospectionEndpoint { get; set; }
    public string? ClientId { get; set; }
    public string? ClientSecret { get; set; }
    public string? Scope { get; set; }
    public Uri? LogoutEndpoint { get; set; }
}
