/*
 * Builds the starting execution record for a photo step from its template definition. Request
 * deserializes the JSON definition when it is constructed, and Handler copies only Category and
 * Description into a PhotoActionExecution, leaving the upload fields at their defaults.
 */
using System.Threading;
using System.Threading.Tasks;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Photo;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Photo
{
    public static class GeneratePhotoAction
    {
        public class Request : IRequest<JObject>
        {
            public PhotoDefinition Definition { get; set; }

            public Request(JObject definition)
            {
                // The conversion runs in the constructor, so a definition that cannot convert to
                // PhotoDefinition fails when the request is created, before any handler runs.
                Definition = definition.ToObject<PhotoDefinition>();
            }
        }

        public class Handler : IRequestHandler<Request, JObject>
        {
            public Task<JObject> Handle(Request request, CancellationToken cancellationToken)
            {
                return Task.FromResult(JObject.FromObject(new PhotoActionExecution
                {
                    Category = request.Definition.Category,
                    Description = request.Definition.Description
                }));
            }
        }
    }
}
