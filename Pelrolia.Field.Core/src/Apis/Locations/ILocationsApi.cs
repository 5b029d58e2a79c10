/*
 * Refit client that queries locations with POST /items, sending the filter as the body.
 */
using Pelrolia.Field.Core.Apis.Locations.Views;
using Refit;
namespace Pelrolia.Field.Core.Apis.Locations
{
    public interface ILocationsApi
    {
        [Post("/items")]
        Task<List<LocationItem>> GetLocations([Body] GetLocationsRequest request);
    }
}
