/*
 * Uploads every file listed by DirectoryHelpers.GetAllFiles to the log API, one at a time. It
 * works only while connected. It gets the session token, builds an ILogApi client, counts all
 * files up front and reports "Uploading File n of total" through the connectivity service before
 * each upload. A file that fails to open or upload is logged as an error and skipped. The loop
 * goes on, so one bad file does not stop the rest.
 */
using Fusillade;
using Pelrolia.Field.Core.Apis.Logs;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;
using Refit;

namespace Pelrolia.Field.Core.Logs;

public static class UploadUnknownFiles
{
    public class Request : IRequest
    {
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly IMobileApiFactory _apiFactory;
        private readonly IApiDirectory _apiDirectory;
        private readonly ICurrentSession _currentSession;
        private readonly IConnectivityService _connectivityService;
        private readonly ILogger<Handler> _logger;

        public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession currentSession, IConnectivityService connectivityService, ILogger<Handler> logger)
        {
            _apiFactory = apiFactory;
            _apiDirectory = apiDirectory;
            _currentSession = currentSession;
            _connectivityService = connectivityService;
            _logger = logger;
        }

        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            // We only want to upload files if there is a internet connection
            if (!_connectivityService.IsConnected())
            {
                // When offline the handler returns without fetching the session or touching the
                // files.
                return;
            }

            var session = await _currentSession.Get(cancellationToken);
            // The client uses the current access token and the UserInitiated priority for its
            // requests.
            var api = _apiFactory.Create<ILogApi>(_apiDirectory.LogApiUrl, session.AccessToken, Priority.UserInitiated);
            
            // Each entry's Value holds file paths. The entries are walked twice: once to count the
            // files and once to upload them.
            var directory = DirectoryHelpers.GetAllFiles();
            
            // The counter starts at 1 so progress reads naturally. With three groups of 2, 0 and 3
            // files, total is 5 and the messages run "1 of 5" through "5 of 5".
            var count = 1;
            
            // Get a count of all upload files at the start to report network sync progress
            var total = directory.SelectMany(x => x.Value).Count();
            
            foreach (var collection in directory)
            {
                foreach (var file in collection.Value)
                {
                    _connectivityService.UpdateSync($"Uploading File {count} of {total}");
                    
                    try
                    {
                        await using var stream = File.OpenRead(file);
                        
                        // We need to dynamically set the content type 
                        var contentType = "application/octet-stream";
                        // The extension check is exact and case-sensitive. Only ".jpeg" and ".png"
                        // get image types, so ".jpg" or ".JPEG" are sent as octet-stream.
                        if (Path.GetExtension(file) == ".jpeg")
                        {
                            contentType = "image/jpeg";
                        }

                        if (Path.GetExtension(file) == ".png")
                        {
                            contentType = "image/png";
                        }

                        // The stream stays open until the upload finishes; `await using` disposes
                        // it when the try block exits.
                        await api.UploadLogFile(new StreamPart(stream, Path.GetFileName(file), contentType));
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Cannot upload file: " + file);
                    }

                    // The counter goes up after failures too, so the progress text still reaches
                    // the total.
                    count += 1;
                }
            }
        }
    }
}
