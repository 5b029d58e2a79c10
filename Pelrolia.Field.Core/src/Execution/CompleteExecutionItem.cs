/*
 * Completes one cached execution. Handle reads the cached item for the command's id from the local
 * blob cache and does nothing unless it is ready to commit. It then marks the item and its task
 * completed, writes tag and anchor changes into the cached inventory target, and clears the
 * "Last_Task" entry. When connected, it also records a route point and sends the item twice around
 * a recursive upload of photo, signature and file content. After that it evicts and re-caches the
 * item. Each exception is logged and swallowed, so a caller never sees a failure.
 */
using Akavache;
using MediatR;
using Microsoft.Extensions.Logging;
using Pelrolia.Inventory.Tasking.Engine.Execution;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.AssignTag;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Maui.Storage;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Logs;
using Pelrolia.Field.Core.Tasks.Generation;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Core.Tasks.Views;
using Pelrolia.Field.Core.Execution.Content;
using Pelrolia.Field.Core.Inventory;

namespace Pelrolia.Field.Core.Execution;

/// <summary>
/// Completes a cached execution: marks it and its task complete, and when online records the route
/// point and uploads photo, file and signature content before the local copy is evicted.
/// </summary>
public static class CompleteExecutionItem
{
    /// <summary>
    /// Carries only the execution id; the handler derives the cache key from it.
    /// </summary>
    public class Command : IRequest
    {
        public Guid Id { get; set; }

        public Command(Guid id)
        {
            Id = id;
        }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly IMediator _mediator;
        private readonly IConnectivityService _connectivityService;
        private readonly ILogger<Handler> _logger;

        public Handler(IMediator mediator, IConnectivityService connectivityService, ILogger<Handler> logger)
        {
            _mediator = mediator;
            _connectivityService = connectivityService;
            _logger = logger;
        }

        public async Task Handle(Command request, CancellationToken cancellationToken)
        {
            try
            {
                // The lookup only finds an item stored under this same key, for example
                // "Task_Execution_" followed by the Guid.
                var cacheKey = $"Task_Execution_{request.Id}";
                var cache = BlobCache.LocalMachine;
                
                // Akavache's GetObject throws KeyNotFoundException for a missing key; that lands
                // in the catch below and is only logged.
                var dirtyItem = await cache.GetObject<TaskExecutionDirtyItem>(cacheKey).GetAwaiter();

                // An item that is not ready to commit is left as it is, with nothing logged.
                if (dirtyItem.ReadyToCommit)
                {
                    // Location is taken now, at completion, but is only used for the route point
                    // in the online branch.
                    var location = await _mediator.Send(new CurrentLocation.Request(), cancellationToken);

                    // Both the string and the enum forms of the status are set so they agree.
                    dirtyItem.TaskStatus = TaskItemStatusEnum.Completed.ToString();
                    dirtyItem.CurrentTaskStatus = TaskItemStatusEnum.Completed;
                    
                    // The completed status is sent before any later step, so an exception further
                    // on does not roll it back here.
                    await _mediator.Send(new UpdateDirtyExecutionItemCache.Command(dirtyItem), cancellationToken);

                    // The task supplies the id for the status update and route point, and the ad
                    // hoc flag.
                    var taskItem = await _mediator.Send(new GetTask.Request(dirtyItem.TaskId), cancellationToken);

                    await _mediator.Send(new UpdateTaskStatus.Request(taskItem.Id, TaskItemStatusEnum.Completed), cancellationToken);
                    await UpdateTargetItem(dirtyItem, cancellationToken);

                    // Cleared whether or not the device is online.
                    await cache.Invalidate("Last_Task");

                    // Offline, no route point is added and no content is uploaded, and the cached
                    // item stays for the next sync to send.
                    if (_connectivityService.IsConnected())
                    {
                        _logger.LogInformation($"Execution Action | Completing Execution Item (Status = 3) | Execution Item {dirtyItem.Id} - {dirtyItem.TaskTarget.Identifier}");

                        // Ad hoc tasks get StartAdhocTask before the route point and the first
                        // upsert.
                        if (taskItem.IsAdhocTask)
                            await _mediator.Send(new StartAdhocTask.Command(dirtyItem), cancellationToken);


                        // The timestamp is the execution's start date, while the position is the
                        // one read at completion.
                        await _mediator.Send(new AddTaskRoute.Command
                        {
                            TaskId = taskItem.Id,
                            Timestamp = dirtyItem.StartDate,
                            Latitude = location.Latitude,
                            Longitude = location.Longitude
                        }, cancellationToken);

                        // The first upsert carries IsUploadComplete false; if an upload throws,
                        // that is the last state sent.
                        dirtyItem.IsUploadComplete = false;

                        await _mediator.Send(new UpsertExecutionItem.Command(dirtyItem), cancellationToken);

                        foreach (var section in dirtyItem.Sections)
                        {
                            // Uploads write a "fileId" into each content step, so the second
                            // upsert carries ids the first did not.
                            await UploadSectionContent(section, request.Id, cancellationToken);
                        }

                        dirtyItem.IsUploadComplete = true;

                        await _mediator.Send(new UpsertExecutionItem.Command(dirtyItem), cancellationToken);

                        _logger.LogInformation("Cache Action | REMOVING ITEM | Execution Item " + JsonConvert.SerializeObject(dirtyItem));

                        // Runs only once the item was sent; any exception above skips this, so
                        // the cached item survives a failed completion.
                        await cache.InvalidateObject<TaskExecutionDirtyItem>(cacheKey);

                        // The sent item takes the place of the one fetched before any work, so the
                        // completed task opens with its answers. It follows the removal, so a
                        // failure here leaves nothing queued.
                        await _mediator.Send(new UpdateExecutionItemCache.Command(dirtyItem), cancellationToken);
                    }

                    // Also logged offline, where the item was kept in the cache rather than sent.
                    _logger.LogInformation($"Execution Action | Completed Execution Item (Status = 3) | Execution Item {dirtyItem.Id} - {dirtyItem.TaskTarget.Identifier}");
                }
            }
            catch (Exception e)
            {
                // Swallowing here means the mediator caller cannot tell a failed completion from a
                // successful one.
                _logger.LogError(e, $"** ERROR ** | Execution Action | There was an error attempting to complete execution task {request.Id}");
            }
        }

        /// <summary>
        /// Writes what the completed item changed on its inventory target into the cached item: the
        /// tag an AssignTag step scanned, and the value a Verify step on an anchor changed.
        /// </summary>
        private async Task UpdateTargetItem(TaskExecutionItem item, CancellationToken cancellationToken)
        {
            // Non-inventory targets are left untouched.
            if (item.TaskTarget.Type != TaskTargetEnum.Inventory) return;

            var inventoryItem = await _mediator.Send(new GetInventoryItem.Request(item.TaskTarget.Id), cancellationToken);

            // An inventory item absent from the cache leaves nothing to update.
            if (inventoryItem == null) return;

            // With several AssignTag steps, each one that has a TagId overwrites the last, so the
            // final one wins.
            foreach (var step in item.FindTaskExecutionActions(ActionTypeEnum.AssignTag))
            {
                var tag = step.ExecutionItem.ToObject<AssignTagExecution>();

                if (tag?.TagId != null)
                {
                    inventoryItem.TagId = tag.TagId;
                    inventoryItem.IsTagged = true;
                }
            }

            foreach (var step in item.FindTaskExecutionActions(ActionTypeEnum.Verify))
            {
                var verification = step.ExecutionItem.ToObject<VerifyActionExecution>();
                var anchor = inventoryItem.Anchors?.FirstOrDefault(x => x.AnchorId == verification?.AnchorId);

                // Only an explicit unverified result with a non-empty new value changes the
                // anchor; for example IsVerified false with UpdatedValue "B" sets the anchor's
                // Value to "B".
                if (anchor != null && verification.IsVerified == false && !string.IsNullOrEmpty(verification.UpdatedValue))
                {
                    anchor.Value = verification.UpdatedValue;
                }
            }

            // Saved even when no step changed anything.
            await _mediator.Send(new UpdateInventoryItemCache.Request(inventoryItem), cancellationToken);
        }

        /// <summary>
        /// Works together with UploadStepContent, recursing through nested sections; steps are
        /// uploaded one at a time, in order.
        /// </summary>
        private async Task UploadSectionContent(TaskExecutionSection section, Guid requestId, CancellationToken cancellationToken)
        {
            foreach (var step in section.Steps)
            {
                await UploadStepContent(section, step, requestId, cancellationToken);
            }
        }

        /// <summary>
        /// Recurses through conditional steps and sections so nested photos, files and signatures
        /// are uploaded too.
        /// </summary>
        private async Task UploadStepContent(TaskExecutionSection section, TaskExecutionStep step, Guid requestId, CancellationToken cancellationToken)
        {
            // Only these three action types carry a file; every other step is only searched for
            // nested steps.
            if (step.ActionType is ActionTypeEnum.Photo or ActionTypeEnum.Signature or ActionTypeEnum.File)
            {
                var fileItem = step.ExecutionItem.ToObject<ContentItem>();

                // A content step with no local path, such as one where nothing was captured, is
                // skipped.
                if (!string.IsNullOrWhiteSpace(fileItem?.FilePath))
                {
                    // For execution id X and file name "a.jpg", the id becomes "X_a.jpg"; it is
                    // written back into the step's JSON so the next upsert includes it.
                    fileItem.FileId = $"{requestId}_{fileItem.FileName}";
                    step.ExecutionItem["fileId"] = fileItem.FileId;

                    _logger.LogInformation($"Execution Action | Uploading Content | Execution Item {requestId} - {fileItem.FileId}");

                    await UploadContent(requestId, fileItem, cancellationToken);
                }
            }

            foreach (var conditionalStep in step.ConditionalSteps)
            {
                await UploadStepContent(section, conditionalStep.Step, requestId, cancellationToken);
            }

            foreach (var conditionalSection in step.ConditionalSections)
            {
                await UploadSectionContent(conditionalSection.Section, requestId, cancellationToken);
            }
        }

        private async Task UploadContent(Guid executionId, ContentItem content, CancellationToken cancellationToken)
        {
            // Resolves the stored path to a file on the device before it is opened.
            var filePath = DirectoryHelpers.FindFile(content.FilePath);

            // The stream is disposed only after the upload command has finished.
            await using var stream = await new FileResult(filePath).OpenReadAsync();

            await _mediator.Send(new Content.UploadContent.Command
            {
                Stream = stream,
                Content = content
            }, cancellationToken);
        }
    }
}
