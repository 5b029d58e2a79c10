/*
 * Builds the starting execution record for an inventory step from its template. Identifier, area
 * and division start as empty strings. Only the template's activated anchors are carried over,
 * each keeping its id and required flag, with no value yet. The result is returned as JSON.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json.Linq;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Inventory;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Inventory
{
    public static class GenerateInventoryAction
    {
        public class Request : IRequest<JObject>
        {
            public InventoryDefinition Definition { get; set; }
            public Request(JObject definition)
            {
                Definition = definition.ToObject<InventoryDefinition>();
            }
        }

        public class Handler : IRequestHandler<Request, JObject>
        {
            public Task<JObject> Handle(Request request, CancellationToken cancellationToken)
            {
                // Example: a template with anchor A (activated, required) and anchor B (not
                // activated) yields one entry, A with Required true. Only A is later checked by
                // ValidateInventoryExecution's ItemValidator.
                return Task.FromResult(JObject.FromObject(new InventoryActionExecution()
                {
                    Identifier = string.Empty,
                    Area = string.Empty,
                    Division = string.Empty,
                    Anchors = request.Definition.Anchors.Where(x => x.Activated).Select(x => new InventoryAnchorExecution()
                    {
                        Id = x.Id,
                        Required = x.Required
                    }).ToList(),
                }));
            }
        }
    }
}
