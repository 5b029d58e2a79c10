/*
 * Builds the starting execution record for a file-upload step. The template's category and
 * description are copied into a new FileActionExecution, which is returned as JSON. The file
 * fields are not set here and keep their defaults until a file is recorded.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json.Linq;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.File;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.File
{
    public static class GenerateFileAction
    {
        public class Request : IRequest<JObject>
        {
            public FileDefinition Definition { get; set; }
            public Request(JObject definition)
            {
                Definition = definition.ToObject<FileDefinition>();
            }
        }

        public class Handler : IRequestHandler<Request, JObject>
        {
            public Task<JObject> Handle(Request request, CancellationToken cancellationToken)
            {
                // Category and Description must be carried over here, because
                // ValidateFileExecution rejects an empty value for either one even on optional
                // steps.
                return Task.FromResult(JObject.FromObject(new FileActionExecution()
                {
                    Category = request.Definition.Category,
                    Description = request.Definition.Description
                }));
            }
        }
    }
}
