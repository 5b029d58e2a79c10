/*
 * Builds the starting execution record for a check step from its template. The request converts
 * the JSON definition to a CheckDefinition as soon as it is constructed. The handler then copies
 * the question and the yes and no labels into a new CheckActionExecution and returns it as JSON.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json.Linq;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Check;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Check
{
    public static class GenerateCheckAction
    {
        public class Request : IRequest<JObject>
        {
            public CheckDefinition Definition { get; set; }
            public Request(JObject definition)
            {
                Definition = definition.ToObject<CheckDefinition>();
            }
        }

        public class Handler : IRequestHandler<Request, JObject>
        {
            /// <summary>
            /// Handle does no I/O, so Task.FromResult wraps the finished record without awaiting
            /// anything.
            /// </summary>
            public Task<JObject> Handle(Request request, CancellationToken cancellationToken)
            {
                return Task.FromResult(JObject.FromObject(new CheckActionExecution()
                {
                    Question = request.Definition.Question,
                    YesText = request.Definition.YesText,
                    NoText = request.Definition.NoText
                }));
            }
        }
    }
}
