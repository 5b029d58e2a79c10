/*
 * Builds the starting execution record for a verify step from its template definition. It copies
 * the definition's settings and, when the step is tied to an anchor on an inventory target, seeds
 * CurrentValue from that target. Request deserializes the JSON definition when it is constructed
 * and keeps the target so Handler can look up the anchor.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify
{
    public static class GenerateVerifyAction
    {
        public class Request : IRequest<JObject>
        {
            public VerifyDefinition Definition { get; set; }
            /// <summary>
            /// Handler reads the target's Type and Anchors only when the definition carries an
            /// AnchorId.
            /// </summary>
            public TaskTargetDetails Target { get; set; }

            public Request(JObject definition, TaskTargetDetails target)
            {
                Definition = definition.ToObject<VerifyDefinition>();
                Target = target;
            }
        }

        public class Handler : IRequestHandler<Request, JObject>
        {
            public Task<JObject> Handle(Request request, CancellationToken cancellationToken)
            {
                // Every definition setting is copied across, and CurrentValue stays null unless
                // the anchor lookup below finds a value. For example, an AnchorId on a target that
                // is not Inventory, or an AnchorId that matches no anchor on the target, leaves
                // CurrentValue null.
                var verification = new VerifyActionExecution
                {
                    AnchorId = request.Definition.AnchorId,
                    Name = request.Definition.Name,
                    DataType = request.Definition.DataType,
                    Icon = request.Definition.Icon,
                    Choices = request.Definition.Choices,
                    AllowNotApplicable = request.Definition.AllowNotApplicable,
                    AllowUnknown = request.Definition.AllowUnknown,
                    RaiseFlagWhenChanged = request.Definition.RaiseFlagWhenChanged,
                    RequireDateWhenChanged = request.Definition.RequireDateWhenChanged
                };

                //  Is this linked to an anchor?
                if (request.Definition.AnchorId.HasValue && request.Target.Type == TaskTargetEnum.Inventory)
                {
                    //  Take the current value from the inventory item
                    var anchor = request.Target.Anchors.FirstOrDefault(x => x.AnchorId == request.Definition.AnchorId);

                    //  Load initial value
                    verification.CurrentValue = anchor?.Value;
                }

                //  Return a new JObject
                return Task.FromResult(JObject.FromObject(verification));
            }
        }
    }
}
