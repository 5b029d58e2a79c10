/*
 * Refit client for task execution items: one query returns outstanding items, and POST commands
 * create ad hoc items, complete or release them, or mark them as unable to complete, each sending
 * its command as the body.
 */
using System.Threading.Tasks;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Refit;

namespace Pelrolia.Field.Core.Apis.Execution
{
    public interface IExecutionApi
    {
        [Get("/outstanding")]
        Task<List<TaskExecutionItem>> GetExecutionItems();
        [Post("/adhoc/create")]
        Task CreateAdhoc([Body] CreateAdhocExecutionItemCommand command);
        [Post("/complete")]
        Task Complete([Body] CompleteExecutionItemCommand command);
        [Post("/release")]
        Task Release([Body] ReleaseExecutionItemCommand command);
        [Post("/can-not-complete")]
        Task CanNotComplete([Body] CanNotCompleteExecutionItemCommand command);
        /// <summary>
        /// Sent as a multipart form with parts named uploadId and file.
        /// </summary>
        [Multipart]
        [Post("/content/upload")]
        Task UploadContent([AliasAs("uploadId")] string uploadId, [AliasAs("file")] StreamPart file);
    }
}
