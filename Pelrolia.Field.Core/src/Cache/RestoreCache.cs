using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Core.Views;
using Pelrolia.Field.Core.Locations.Views;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;

namespace Pelrolia.Field.Core.Cache;

/// <summary>
/// The reverse of BackupCache: puts each file of the cache-backup folder back into the cache
/// under its key. Answers true when something was restored.
/// </summary>
public static class RestoreCache
{
    public class Request : IRequest<bool>
    {
    }

    public class Handler : IRequestHandler<Request, bool>
    {
        private readonly ILogger<Handler> _logger;

        public Handler(ILogger<Handler> logger)
        {
            _logger = logger;
        }

        public async Task<bool> Handle(Request request, CancellationToken cancellationToken)
        {
            var restored = 0;
            try
            {
                // The same folder BackupCache writes: beside the app data directory, in its parent.
                var backupPath = Path.Combine(new DirectoryInfo(FileSystem.AppDataDirectory).Parent!.FullName, "cache-backup");
                if (!Directory.Exists(backupPath))
                {
                    return false;
                }

                foreach (var filePath in Directory.GetFiles(backupPath, "*.json"))
                {
                    var key = Path.GetFileNameWithoutExtension(filePath);

                    // Inserted under its own type, so GetAllObjects of that type finds it again.
                    var insert = typeof(Handler).GetMethod(nameof(Insert), BindingFlags.NonPublic | BindingFlags.Static)!
                        .MakeGenericMethod(EntryType(key));
                    await (IObservable<System.Reactive.Unit>)insert.Invoke(null, new object[] { key, File.ReadAllText(filePath) })!;
                    restored++;
                }

                _logger.LogInformation($"RESTORE | COMPLETED | {restored} entries");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "** RESTORE | ERROR");
            }

            return restored > 0;
        }

        private static IObservable<System.Reactive.Unit> Insert<T>(string key, string json) =>
            BlobCache.LocalMachine.InsertObject(key, JsonConvert.DeserializeObject<T>(json));

        /// <summary>
        /// The type each other entry of the app is stored and read with, by its key.
        /// </summary>
        private static readonly Dictionary<string, Type> EntryTypes = new()
        {
            [Inventory.GetInventoryItems.CacheKey] = typeof(List<InventoryMapItem>),
            [Inventory.Map.BuildSuggestedInventoryItems.Key] = typeof(List<SuggestedMapItem<InventoryMapItem>>),
            ["user-tasks"] = typeof(List<TaskMapItem>),
            ["adhoc-tasks"] = typeof(List<TaskMapItem>),
            ["Last_Task"] = typeof(TaskMapItem),
            ["execution-items"] = typeof(List<TaskExecutionItem>),
            ["adhoc-execution-items"] = typeof(List<TaskExecutionItem>),
            ["start-actions"] = typeof(List<Guid>),
            ["user-locations"] = typeof(List<LocationMapItem>),
            [Locations.Map.BuildSuggestedLocationItems.Key] = typeof(List<SuggestedMapItem<LocationMapItem>>),
            ["offline-task-position"] = typeof(List<SetTaskPositionCommand>),
            ["offline-clearing-routes"] = typeof(List<ClearRouteCommand>),
            ["offline-task-routes"] = typeof(List<AddRouteCommand>),
            ["Last_Cache"] = typeof(DateTimeOffset),
            ["request-photo"] = typeof(bool),
            [Logs.UploadLogFile.Key] = typeof(bool),
        };

        /// <summary>
        /// A request's cached response is stored under the request's type name; execution items
        /// waiting to be sent under Task_Execution_{id}; the app's other entries as EntryTypes
        /// says. Any other entry keeps its plain JSON.
        /// </summary>
        private static Type EntryType(string key)
        {
            if (key.StartsWith("Task_Execution_"))
            {
                return typeof(TaskExecutionDirtyItem);
            }

            if (EntryTypes.TryGetValue(key, out var entryType))
            {
                return entryType;
            }

            var requestType = typeof(Handler).Assembly.GetType(key);
            var response = requestType?.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRequest<>));

            return response?.GetGenericArguments()[0] ?? typeof(JToken);
        }
    }
}
