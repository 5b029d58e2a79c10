/*
 * Builds the starting execution record for a geolocate step. It takes no input and returns a
 * default GeolocateActionExecution as JSON, with no coordinates set.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Geolocate
{
    public static class GenerateGeolocateAction
    {
        public class Request : IRequest<JObject>
        {}

        public class Handler : IRequestHandler<Request, JObject>
        {
            public Task<JObject> Handle(Request request, CancellationToken cancellationToken)
            {
                return Task.FromResult(JObject.FromObject(new GeolocateActionExecution()));
            }
        }
    }
}
