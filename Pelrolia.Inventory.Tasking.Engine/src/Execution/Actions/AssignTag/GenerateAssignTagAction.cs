using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.AssignTag
{
    public static class GenerateAssignTagAction
    {
        public class Request : IRequest<JObject>
        {}

        public class Handler : IRequestHandler<Request, JObject>
        {
            public Task<JObject> Handle(Request request, CancellationToken cancellationToken)
            {
                // The result starts with no tag. It has no definition input, so every
                // AssignTag step begins the same way.
                return Task.FromResult(JObject.FromObject(new AssignTagExecution()));
            }
        }
    }
}
