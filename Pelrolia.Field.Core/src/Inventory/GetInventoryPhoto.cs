/*
 * Returns a local file path for an inventory item's photo, downloading the photo once into the
 * app's cache directory and reusing the file on later calls. Handle looks for a file named after
 * the item id. Only when that file is absent does SavePhoto call the inventory API with the
 * current session's token, and any bytes it returns are written to that path. The path is returned
 * whether or not a file was written, so after a failed download it points to no file and the next
 * call tries again.
 */
using Pelrolia.Field.Core.Apis.Inventory;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using System.Linq;

namespace Pelrolia.Field.Core.Inventory;

public static class GetInventoryPhoto
{
    public class Request : IRequest<string>
    {
        public Request(Guid itemId)
        {
            this.ItemId = itemId;
        }

        public Guid ItemId { get; set; }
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
            var filename = $"inventory_photo_{request.ItemId}";

            string filepath = Path.Combine(FileSystem.CacheDirectory, filename);

            // A file that already exists is never refreshed, even if the photo has changed on the
            // server.
            if(!File.Exists(filepath))
            {
                byte[]? data = await SavePhoto(request, cancellationToken);

                // Null means the download failed or the body was declared empty; nothing is
                // written in either case.
                if (data != null)
                {
                    await File.WriteAllBytesAsync(filepath, data, cancellationToken);
                }
            }
            
            return filepath;
        }

        /// <summary>
        /// Swallows all errors and returns null, so callers never see an exception from the network.
        /// </summary>
        public async Task<byte[]?> SavePhoto(Request request, CancellationToken cancellationToken)
        {
            byte[]? image = null;

            try
            {
                var session = await _currentSession.Get(cancellationToken);

                var api = _apiFactory.Create<IInventoryApi>(_apiDirectory.InventoryApiUrl, session.AccessToken);

                using var response = await api.GetPhoto(request.ItemId);

                // Null when the response has no Content-Length header (sent chunked or
                // compressed); the body is read all the same.
                var contentLength = response.Content.Headers.ContentLength;

                // A declared length of zero skips the read and leaves image null.
                if(contentLength != 0)
                {
                    image = await response.Content.ReadAsByteArrayAsync();
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Cannot Get Item Photo", ex);
            }
            
            return image;
        }
    }
}
