/*
 * Refit client that uploads logs as multipart forms, one stream part each, to /entry or /file.
 */
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Refit;

namespace Pelrolia.Field.Core.Apis.Logs
{
    public interface ILogApi
    {
        [Post("/entry")]
        [Multipart]
        Task UploadLog(StreamPart file);
        [Post("/file")]
        [Multipart]
        Task UploadLogFile(StreamPart file);
    }
}
