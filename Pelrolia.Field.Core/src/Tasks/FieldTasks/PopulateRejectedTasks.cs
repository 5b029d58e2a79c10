/*
 * Runs through the task list, keeps the tasks with rejected status, and for each loads its
 * execution item. It restores missing file and photo content on the steps directly under each
 * section, then writes the item back to the cache. Tasks and steps are handled one at a time, each
 * await finishing before the next starts.
 */
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Execution.Actions;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

/// <summary>
/// For tasks sent back as rejected, downloads again any file or photo content that is missing on
/// the device, and keeps its new path in the cached execution item.
/// </summary>
public static class PopulateRejectedTasks
{
    /// <summary>
    /// Takes no parameters; the set of tasks comes entirely from GetTasks.
    /// </summary>
    public class Command() : IRequest;

    public class Handler(IMediator mediator) : IRequestHandler<Command>
    {
        private readonly IMediator _mediator = mediator;

        public async Task Handle(Command request, CancellationToken cancellationToken)
        {
            var tasks = await _mediator.Send(new GetTasks.Request(), cancellationToken);
            var rejectedTasks = tasks.Where(x => x.Status == Views.TaskItemStatusEnum.Rejected);
            List<Task> _tasks = new List<Task>();
            foreach (var task in rejectedTasks)
            {
                var executionItem = await _mediator.Send(new GetExecutionItem.Request(task.Id), cancellationToken);
                foreach (var section in executionItem.Sections)
                {
                    foreach (var step in section.Steps)
                    {
                        await DownloadContent(step, cancellationToken);
                    }
                }
                // The item is written back for every rejected task, whether or not any content was
                // downloaded.
                await _mediator.Send(new UpdateExecutionItemCache.Command(executionItem), cancellationToken);
            }
            await Task.WhenAll(_tasks);
        }

        private async Task DownloadContent(TaskExecutionStep step, CancellationToken cancellationToken)
        {
            if (step.ActionType == ActionTypeEnum.File)
            {
                var executionItem = step.ExecutionItem.ToObject<InitiatedFileActionExecution>();
                // File.Exists is false for a missing, null or empty path, so content never
                // downloaded before is fetched too; the path returned by the download replaces the
                // stored one.
                if (!File.Exists(executionItem.FilePath))
                {
                    executionItem.FilePath = await _mediator.Send(new DownloadTaskContent.Request(executionItem.FileId), cancellationToken);
                    // The payload is rebuilt only when the path changed, so other steps keep their
                    // JSON as it was.
                    step.ExecutionItem = Newtonsoft.Json.Linq.JObject.FromObject(executionItem);
                }
            }
            // Photo steps follow the same rule as file steps, using their own payload type.
            if (step.ActionType == ActionTypeEnum.Photo)
            {
                var executionItem = step.ExecutionItem.ToObject<InitiatedPhotoActionExecution>();
                if (!File.Exists(executionItem.FilePath))
                {
                    executionItem.FilePath = await _mediator.Send(new DownloadTaskContent.Request(executionItem.FileId), cancellationToken);
                    step.ExecutionItem = Newtonsoft.Json.Linq.JObject.FromObject(executionItem);
                }
            }
        }
    }
}
