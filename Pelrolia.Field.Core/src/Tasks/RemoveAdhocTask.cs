/*
 * Deletes an ad hoc task from local storage. It drops the task from the cached list of ad hoc
 * tasks, invalidates the execution entry for the item, and then asks for the location cache to be
 * rebuilt from what remains.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Locations;
using MediatR;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Tasks;

public static class RemoveAdhocTask
{
    public class Command : IRequest
    {
        public TaskExecutionDirtyItem ExecutionItem { get; set; }

        public Command(TaskExecutionDirtyItem executionItem)
        {
            ExecutionItem = executionItem;
        }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            // The execution entry is keyed by the execution item's Id, while the list below is
            // filtered by its TaskId.
            var cacheKey = $"Task_Execution_{command.ExecutionItem.Id}";
            var typeKey  = "adhoc-tasks";
            var cache    = BlobCache.LocalMachine;

            // Unlike GetOrCreateObject, Akavache's GetObject fails when the key is absent, so this
            // expects the ad hoc list to be stored already.
            var adhocTasks = await cache.GetObject<List<TaskMapItem>>(typeKey);

            // Removes every entry with that TaskId, not just the first; if none matches, the list
            // is written back unchanged.
            adhocTasks = adhocTasks.Where(x => x.Id != command.ExecutionItem.TaskId).ToList();

            await cache.InsertObject(typeKey, adhocTasks);

            await cache.Invalidate(cacheKey);

            // Sent last, so the rebuild reads the list without the removed task.
            await _mediator.Send(new RebuildLocationCache.Request(), cancellationToken);
        }
    }
}
