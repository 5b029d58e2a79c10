/*
 * Refit client for inventory items and their comments, content and photos. List and comment
 * endpoints return deserialized views, while the download endpoints return the raw
 * HttpResponseMessage so callers work with the body stream.
 */
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Refit;

namespace Pelrolia.Field.Core.Apis.Inventory
{
    public interface IInventoryApi
    {
        [Get("/items")]
        Task<List<InventoryMapItem>> GetItems();
        /// <summary>
        /// AliasAs binds itemId to the {inventoryItemId} route segment.
        /// </summary>
        [Get("/photos/download/{inventoryItemId}")]
        Task<HttpResponseMessage> GetPhoto([AliasAs("inventoryItemId")] Guid itemId);
        [Get("/comments/{inventoryItemId}")]
        Task<List<InventoryItemCommentView>> GetComments([AliasAs("inventoryItemId")] Guid inventoryItemId);
        [Get("/content/{inventoryItemId}")]
        Task<List<InventoryItemContentView>> GetContent([AliasAs("inventoryItemId")] Guid inventoryItemId);
        [Get("/content/download/{contentId}")]
        Task<HttpResponseMessage> DownloadContent([AliasAs("contentId")] Guid contentId);
        [Get("/content/download/task/{fileId}")]
        Task<HttpResponseMessage> DownloadTaskContent([AliasAs("fileId")] string fileId);
    }
}
