/*
 * Refit client whose GetPermissions issues GET /permissions and returns a single PermissionsView.
 */
using Pelrolia.Field.Core.Areas;
using Pelrolia.Field.Core.Apis.Permissions.Views;
using Refit;
using Polly;
using Polly.Wrap;

namespace Pelrolia.Field.Core.Apis.Permissions
{
    public interface IPermissionsApi
    {
        [Get("/permissions")]
        Task<PermissionsView> GetPermissions();
    }
}
