/*
 * Uploads one content stream to the execution API under the file id of its ContentItem. The file
 * id is checked before the session is read, so a command without an id fails straight away with no
 * network call. The stream is sent as a multipart StreamPart carrying the item's file name and
 * content type. The handler neither rewinds nor disposes the stream, so the caller owns it and
 * must position it at the start.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Fusillade;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Refit;
using System.Text.Json.Serialization;
using Pelrolia.Field.Core.Logs;

namespace Pelrolia.Field.Core.Execution.Content
{
    public static class UploadContent
    {
        public class Command : IRequest, IResilientAction
        {

            public Stream Stream { get; set; }

            public ContentItem Content { get; set; }

        }


        public class Handler : IRequestHandler<Command>
        {
            private readonly IMobileApiFactory _apiFactory;
            private readonly IApiDirectory _apiDirectory;
            private readonly ICurrentSession _currentSession;

            public Handler(IMobileApiFactory apiFactory, IApiDirectory apiDirectory, ICurrentSession currentSession)
            {
                _apiFactory = apiFactory;
                _apiDirectory = apiDirectory;
                _currentSession = currentSession;
            }

            public async Task Handle(Command command, CancellationToken cancellationToken)
            {
                // Content must not be null; a null Content throws NullReferenceException here
                // instead of the ArgumentException.
                if (string.IsNullOrEmpty(command.Content.FileId))
                {
                    throw new ArgumentException("File Id cannot be empty");
                }

                var session = await _currentSession.Get(cancellationToken);
                var executionApi = _apiFactory.Create<Pelrolia.Field.Core.Apis.Execution.IExecutionApi>(_apiDirectory.ExecutionUrl, session.AccessToken, Priority.UserInitiated);
                // The last StreamPart argument is null, so no explicit part name is given and
                // Refit applies its own default.
                await executionApi.UploadContent(command.Content.FileId, new StreamPart(command.Stream, command.Content.FileName, command.Content.ContentType, null));
            }
        }
    }
}
