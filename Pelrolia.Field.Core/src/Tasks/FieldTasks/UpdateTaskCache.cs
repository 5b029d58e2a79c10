/*
 * Writes one task into a cached list in the local machine blob cache, replacing the entry with the
 * same Id or appending it, then broadcasts a TaskUpdatedMessage. Ad-hoc and other tasks live under
 * separate keys, and only the non-ad-hoc list gets a fresh expiration on each write.
 */
using Akavache;
using CommunityToolkit.Mvvm.Messaging;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public static class UpdateTaskCache
{
    public class Request : IRequest
    {
        public TaskMapItem Item { get; set; }

        public Request(TaskMapItem item)
        {
            Item = item;
        }
    }


    public class Handler : IRequestHandler<Request>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task Handle(Request request, CancellationToken cancellationToken)
        {

            var cache = BlobCache.LocalMachine;

            if (!request.Item.IsAdhocTask)
            {
                await UpdateCacheItem(request.Item, cache, "user-tasks", false).ConfigureAwait(true);
            }
            else
            {
                await UpdateCacheItem(request.Item, cache, "adhoc-tasks", true).ConfigureAwait(true);
            }

            WeakReferenceMessenger.Default.Send(new TaskUpdatedMessage(request.Item));
        }


        #region Private

        private static async Task UpdateCacheItem(TaskMapItem item, IBlobCache cache, string key, bool isAdhoc)
        {
            // The 24-hour expiration applies only when the list is created here; an existing list
            // is read back as stored.
            List<TaskMapItem> list = await cache.GetOrCreateObject(key, () => new List<TaskMapItem>(),
                absoluteExpiration: DateTimeOffset.Now.AddHours(24));

            // FirstOrDefault returns null when no item shares the Id, and IndexOf then gives -1,
            // so the item is appended.
            var index = list.IndexOf(list.FirstOrDefault(x => x.Id == item.Id));
            if (index != -1)
            {
                list[index] = item;
            }
            else
            {
                list.Add(item);
            }

            // The ad-hoc list is rewritten with no expiration, while the user-task list gets a new
            // 24-hour expiration, so each update extends its lifetime.
            if (isAdhoc)
            {
                await cache.InsertObject(key, list);
            }
            else
            {
                await cache.InsertObject(key, list, absoluteExpiration: DateTimeOffset.Now.AddHours(24));
            }
        }

        #endregion
    }
}
