/*
 * A MediatR command and handler write one TaskExecutionItem into a list kept in Akavache's
 * LocalMachine cache. The handler picks the list key from IsTechnicianAdhoc. UpdateCacheItem reads
 * that list, replaces the entry with the same Id or appends the item, and writes the whole list
 * back. Nothing is written when no list is stored under the key.
 */
using Akavache;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Cryptography;

namespace Pelrolia.Field.Core.Execution;

public static class UpdateExecutionItemCache
{
    public class Command : IRequest
    {
        public TaskExecutionItem Item { get; set; }

        public Command(TaskExecutionItem item)
        {
            Item = item;
        }
    }

    public class Handler : IRequestHandler<Command>
    {
        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            var cache = BlobCache.LocalMachine;

            if (command.Item.IsTechnicianAdhoc)
            {
                await UpdateCacheItem(command.Item, cache, "adhoc-execution-items");
            }
            else
            {
                await UpdateCacheItem(command.Item, cache, "execution-items");
            }
        }
    }

    /// <summary>
    /// Works as a read-modify-write of the entire list. The stored value is replaced as a whole,
    /// not patched.
    /// </summary>
    private static async Task UpdateCacheItem(TaskExecutionItem item, IBlobCache cache, string key) 
    {
        var tasks = await cache.GetObject<List<TaskExecutionItem>>(key).Catch((KeyNotFoundException _) => Observable.Return<List<TaskExecutionItem>>(null));

        // The cache is only updated when the list already exists under this key; a missing or
        // expired one answers null above.
        if (tasks != null)
        {
            // Matching is by Id alone. If several entries share the Id, only the first is
            // replaced.
            var existing = tasks.FirstOrDefault(x => x.Id == item.Id);

            // With no match, existing is null and IndexOf returns -1, which leads to an append.
            var index = tasks.IndexOf(existing);

            if (index != -1)
            {
                tasks[index] = item;
            }
            else
            {
                tasks.Add(item);
            }

            // InsertObject is called with no expiration argument, so the new list takes the place
            // of the old one under the same key.
            await cache.InsertObject<List<TaskExecutionItem>>(key, tasks);
        }
    }
}
