/*
 * Copies every entry in the local-machine Akavache cache to disk as one JSON file per key. The
 * files go in a "cache-backup" folder created beside the app data directory, not inside it. Each
 * entry is read back as a plain object, serialized with Newtonsoft and written under its key, and
 * the file sizes are added up. Any exception stops the run and is only logged, so files written
 * before the failure stay on disk and the caller never sees an error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Pelrolia.Field.Core.Cache;

public static class BackupCache
{
    public class Request : IRequest
    {
        public Request()
        {
        }
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly ILogger<Handler> _logger;

        public Handler(ILogger<Handler> logger)
        {
            _logger = logger;
        }

        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            try
            {
                var stopwatch= Stopwatch.StartNew();
                _logger.LogInformation("attempting to save cache to disk");
                var rootPath = new DirectoryInfo(FileSystem.AppDataDirectory);
                // The parent of AppDataDirectory is used, so the backup survives clearing of the
                // app data folder itself; the null-forgiving operator assumes that directory
                // always has a parent.
                var backupPath = Path.Combine(rootPath.Parent!.FullName, "cache-backup");
                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }

                var size = 0L;
                var allKeys = await BlobCache.LocalMachine.GetAllKeys();
                foreach (var key in allKeys)
                {
                    var item = await BlobCache.LocalMachine.GetObject<object>(key);

                    var blob = JsonConvert.SerializeObject(item);

                    // The cache key becomes the file name unchanged, and WriteAllText overwrites
                    // any earlier backup of the same key.
                    var filePath = Path.Combine(backupPath, $"{key}.json");
                    File.WriteAllText(filePath, blob);

                    // This is a running total, so the debug line below shows bytes written so far
                    // rather than this file's size: two 100-byte files log 100, then 200.
                    size += new FileInfo(filePath).Length;
                    _logger.LogDebug($"Backup successful for key: {key} - {size} bytes");
                }

                stopwatch.Stop();
                _logger.LogInformation($"BACKUP | COMPLETED | SIZE: {size} bytes, TIME: {stopwatch.Elapsed.TotalSeconds} seconds");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "** BACKUP | ERROR");
            }
        }
    }
}
