/*
 * Returns a task content file, trying the local copy first and downloading it only when that
 * fails. Any exception from the local lookup, not only a missing file, leads to the fallback. With
 * a connection, the file is fetched through the DownloadTaskContent request using FileId. Without
 * one, the result is null, which callers must handle.
 */
using System.Threading;
using System.Threading.Tasks;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Logs;
using MediatR;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Core.Content
{
    public static class GetOrFetchContent
    {
        public class Request : IRequest<FileResult>
        {
            public string FilePath { get; set; }
            public string FileId { get; set; }


        }


        public class Handler : IRequestHandler<Request, FileResult>
        {
            private readonly IMediator _mediator;
            private readonly IConnectivityService _connectivityService;

            public Handler(IMediator mediator, IConnectivityService connectivityService)
            {
                _mediator = mediator;
                _connectivityService = connectivityService;

            }
            public async Task<FileResult> Handle(Request request, CancellationToken cancellationToken)
            {
                try
                {
                    // FilePath is used for the local lookup, while FileId is only used for the
                    // download.
                    return new FileResult(DirectoryHelpers.FindFile(request.FilePath));
                }
                catch (System.Exception)
                {
                    if (_connectivityService.IsConnected())
                    {

                        var result = await _mediator.Send(new DownloadTaskContent.Request(request.FileId), cancellationToken);

                        return new FileResult(result);
                    }
                    else
                        return null;

                }



            }
        }
    }
}
