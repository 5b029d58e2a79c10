/*
 * Refit client for the account service: ChangePassword posts its command as the request body.
 */
using Pelrolia.Field.Core.Apis.Account.Views;
using Refit;
using Polly;
using Polly.Wrap;

namespace Pelrolia.Field.Core.Apis.Account
{
    public interface IAccountApi
    {
        [Post("/change-password")]
        Task ChangePassword([Body] ChangePasswordCommand command);
    }
}
