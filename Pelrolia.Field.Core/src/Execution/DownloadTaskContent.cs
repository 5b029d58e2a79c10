/*
 * Fetches a task content file by id and returns the path of a local copy in the app cache
 * directory. If a copy already exists, it is reused without contacting the server. Otherwise
 * SavePhoto pulls the bytes from the inventory API, using the current session's access token, and
 * Handle writes them to the file. The request is marked IResilientAction.
 */
using Fusillade;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Pelrolia.Field.Core.Apis.Inventory;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;

namespace Pelrolia.Field.Core.Execution;

public static class DownloadTaskContent
{
    public class Request : IRequest<string>, IResilientAction
    {
        public string FileId { get; set; }

        public Request(string fileId)
        {
            FileId = fileId;
        }
    }
    
    public class Handler : IRequestHandler<Request, string>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;
        private readonly ILogger<Handler> _logger;

        public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession currentSession, ILogger<Handler> logger)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
            _logger = logger;
        }

        public async Task<string> Handle(Request request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Downloading Task Content");
            _logger.LogDebug(@"Downloading Task Content $" + request.FileId);

            // The cached file is named by the FileId alone, so equal ids share one file.
            var filepath = Path.Combine(FileSystem.CacheDirectory, request.FileId);

            // Any existing file is returned as it is, including an empty one left by an earlier
            // zero-length download.
            if (File.Exists(filepath))
                return filepath;

            var data = await SavePhoto(request, cancellationToken);
            
            // An empty file (a Content-Length of zero) is written empty.
            await File.WriteAllBytesAsync(filepath, data ?? [], cancellationToken);
            
            return filepath;
        }

        public async Task<byte[]> SavePhoto(Request request, CancellationToken cancellationToken)
        {
            // The session is read on every download so the current access token is used.
            var session = await _currentSession.Get(cancellationToken);
            
            byte[] image = null;
        
            // The API client is built per call with user-initiated priority.
            var api = _apiFactory.Create<IInventoryApi>(_apiDirectory.InventoryApiUrl, session.AccessToken, Priority.UserInitiated);
            // The response is disposed when the method returns, after its body has been read.
            using var response = await api.DownloadTaskContent(request.FileId);
            // Null when the response carries no Content-Length header (sent chunked or compressed);
            // its body is read all the same.
            var contentLength = response.Content.Headers.ContentLength;

            // With a zero length the result stays null, and the caller then writes an empty file.
            if (contentLength != 0)
            {
                image = await response.Content.ReadAsByteArrayAsync();
            }
            
            return image;
        }
    }
}
