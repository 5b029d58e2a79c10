/*
 * Refit client that posts a tag-to-asset association command to /associate/asset.
 */
using Pelrolia.Field.Core.Apis.Tag.ViewModels;
using Refit;

namespace Pelrolia.Field.Core.Apis.Tag
{
    public interface ITagApi
    {
        [Post("/associate/asset")]
        Task AssociateAsset([Body] AssociateAssetTagCommand command);
    }
}
