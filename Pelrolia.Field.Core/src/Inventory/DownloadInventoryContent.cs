/*
 * Turns a content id into a local file path. Handle derives a cache file name from the id and
 * calls SavePhoto only when that file does not exist yet. SavePhoto fetches the content through
 * the inventory API with the current session's access token, and Handle writes the returned bytes
 * to the cache directory. Later requests for the same id return the existing file without a
 * network call.
 */
using Pelrolia.Field.Core.Apis.Inventory;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Core.Inventory;

public static class DownloadInventoryContent
{
    public class Request : IRequest<string>
    {
        public Guid ContentId { get; set; }

        public Request(Guid contentId)
        {
            ContentId = contentId;
        }
    }
    
    public class Handler : IRequestHandler<Request, string>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;
        private readonly ILogger<Handler> _logger;

        public Handler(IMobileApiFactory apiFactory, 
            IApiDirectory apiDirectory,
            ICurrentSession currentSession, 
            ILogger<Handler> logger)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
            _logger = logger;
        }
        
        public async Task<string> Handle(Request request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Downloading Inventory Content");
            _logger.LogDebug($"Downloading Inventory Content ${request.ContentId}");

            // The name depends only on ContentId, so it acts as the cache key; for example, the
            // same Guid always maps to the same .jpg path.
            var filename = $"inventory_photo_content_{request.ContentId}.jpg";
            var filepath = Path.Combine(FileSystem.CacheDirectory, filename);

            // Only existence is checked, so an empty file written by an earlier download is
            // returned as is and never fetched again.
            if (!File.Exists(filepath))
            {
                var photoAsByteArray = await SavePhoto(request, cancellationToken);
                await File.WriteAllBytesAsync(filepath, photoAsByteArray ?? [], cancellationToken);
            }
            
            return filepath;
        }

        public async Task<byte[]> SavePhoto(Request request, CancellationToken cancellationToken)
        {
            // The session is read on each download, so the API client is built with the access
            // token current at that moment.
            var session = await _currentSession.Get(cancellationToken);
            byte[] image = null;

            // The using declaration disposes the response when SavePhoto returns, after the body
            // has been read.
            using var response = await _apiFactory
                .Create<IInventoryApi>(_apiDirectory.InventoryApiUrl, session.AccessToken, Fusillade.Priority.UserInitiated)
                .DownloadContent(request.ContentId);

            // Null when the content headers have no Content-Length entry (sent chunked or
            // compressed); the body is read all the same.
            var length = response.Content.Headers.ContentLength;

            // Only a length of zero leaves the body unread; image then stays null and Handle
            // writes an empty file.
            if (length != 0)
            {
                image = await response.Content.ReadAsByteArrayAsync();
            }

            return image;
        }
    }
}
