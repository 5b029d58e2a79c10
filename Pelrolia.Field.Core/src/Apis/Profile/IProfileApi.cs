/*
 * Refit client for the user profile: the empty route makes GetProfile call the base URL itself,
 * and the other calls list companies, switch company by id and check access to a package.
 */
using Pelrolia.Field.Core.Areas;
using Pelrolia.Field.Core.Apis.Profile.Views;
using Refit;
using Polly;
using Polly.Wrap;

namespace Pelrolia.Field.Core.Apis.Profile
{
    public interface IProfileApi
    {
        [Get("")]
        Task<ProfileView> GetProfile();
        [Get("/companies")]
        Task<ProfileCompanyResponse> GetCompanies();
        [Post("/switch/companies/{companyId}")]
        Task SwitchCompanies([AliasAs("companyId")] Guid companyId, [Body] string body);
        [Get("/access/{packageId}")]
        Task<AccessResponse> HasAccess([AliasAs("packageId")] Guid packageId);
    }
}
