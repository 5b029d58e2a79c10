using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelrolia.Field.Core.Apis.Execution.Views;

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
                    var type = EntryType(key);
                    var value = JsonConvert.DeserializeObject(File.ReadAllText(filePath), type);

                    // Inserted under its own type, so GetAllObjects of that type finds it again.
                    var insert = typeof(BlobCacheExtensions).GetMethods()
                        .First(m => m.Name == nameof(BlobCacheExtensions.InsertObject) && m.GetParameters().Length == 4)
                        .MakeGenericMethod(type);
                    await (IObservable<System.Reactive.Unit>)insert.Invoke(null, new[] { BlobCache.LocalMachine, key, value, null })!;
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

        /// <summary>
        /// A request's cached response is stored under the request's type name; execution items
        /// waiting to be sent under Task_Execution_{id}. Other entries keep their plain JSON.
        /// </summary>
        private static Type EntryType(string key)
        {
            if (key.StartsWith("Task_Execution_"))
            {
                return typeof(TaskExecutionDirtyItem);
            }

            var requestType = typeof(Handler).Assembly.GetType(key);
            var response = requestType?.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRequest<>));

            return response?.GetGenericArguments()[0] ?? typeof(JToken);
        }
    }
}
