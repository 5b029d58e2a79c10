/*
 * Refit client whose Get issues GET /available and returns the anchor list.
 */
using Pelrolia.Field.Core.Apis.Anchors.Views;
using Refit;

namespace Pelrolia.Field.Core.Apis.Anchors
{
    public interface IAnchorApi
    {
        [Get("/available")]
        Task<List<AnchorView>> Get();
    }
}
