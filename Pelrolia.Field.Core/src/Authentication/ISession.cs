/*
 * Minimal session shape exposing only a settable access token.
 */
namespace Pelrolia.Field.Core.Authentication
{
    public interface ISession
    {
        string AccessToken { get; set; }
    }
}
