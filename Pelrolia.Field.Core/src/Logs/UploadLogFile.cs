/*
 * Uploads the app's log file to the log API and deletes it after a successful send. When offline,
 * it only stores a true flag under Key in the local cache and returns. Otherwise it marks the
 * connectivity service as syncing and may skip files of 1 MB or less. It then sends a shutdown-log
 * request, streams the file and clears the syncing flag at the end.
 */
using Pelrolia.Field.Core.Apis.Logs;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Connectivity;
using Akavache;
using Fusillade;
using MediatR;
using Refit;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Logs;

public static class UploadLogFile
{
    /// <summary>
    /// Cache key of the flag written when an upload is wanted but there is no connection.
    /// </summary>
    public const string Key = "send_logs";
    
    public class Command(bool checkSize = false)  : IRequest
    {
        public bool CheckSize { get; set; } = checkSize;
    }

    public class Handler(
        IMobileApiFactory apiFactory, 
        IApiDirectory apiDirectory,
        ICurrentSession currentSession,
        IConnectivityService connectivityService,
        IMediator mediator)
        : IRequestHandler<Command>
    {
        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            // Wait on a connection
            if (!connectivityService.IsConnected())
            {
                await BlobCache.LocalMachine.InsertObject(Key, true);
                return;
            }
            
            connectivityService.IsSyncing = true;
            connectivityService.UpdateSync("Sending Logs...");
            var logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "spark.app.log");
            
            if (File.Exists(logFilePath))
            {
                var logFileInfo = new FileInfo(logFilePath);
                
                // With CheckSize false, every existing file is sent. With it true, the file must
                // exceed 1,048,576 bytes: a 1,048,576-byte file is skipped and a 1,048,577-byte
                // file is sent.
                if(!command.CheckSize || (command.CheckSize && logFileInfo.Length > 1024 * 1024)) // Upload files greater than 1MB if checkSize = true
                {
                    var session = await currentSession.Get(cancellationToken);
                
                    // Without a session nothing is sent, and the file stays on disk for a later
                    // attempt.
                    if (session != null)
                    {
                        try
                        {
                            await mediator.Send(new LogAppShutdown.Request(), cancellationToken);
                            
                            var apiService = apiFactory.Create<ILogApi>(apiDirectory.LogApiUrl, session.AccessToken, Priority.UserInitiated);
                        
                            // The stream is closed once sent, so the Delete below does not run
                            // while it is still open.
                            await using var fileStream = File.OpenRead(logFilePath);
                        
                            await apiService.UploadLog(
                                new StreamPart(fileStream, logFilePath, "text/plain")
                            );
                            await fileStream.DisposeAsync();
                        
                            // Deletion only happens after UploadLog returns. Any exception in this
                            // block skips it, so a failed upload leaves the file to be sent next
                            // time.
                            File.Delete(logFilePath);
                        }
                        catch (Exception)
                        {
                            // ignored - ok to fail upload, we don't log the failure.
                        }
                    }
                }
            }

            // Reached after a send, a skipped or missing file, a null session or a swallowed
            // upload error.
            connectivityService.IsSyncing = false;
        }
    }
}
