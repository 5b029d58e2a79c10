namespace Pelrolia.Field.Core.Authentication;

/// <summary>
/// Cached as a whole object; holds only the bearer token.
/// </summary>
public class Session : ISession
{
    public string? AccessToken { get; set; }
}
