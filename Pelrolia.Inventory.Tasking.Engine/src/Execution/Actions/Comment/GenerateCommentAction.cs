/*
 * Builds the starting execution record for a comment step. The template's statement is copied into
 * a CommentExecution, and the comment starts as an empty string. The result is returned as JSON
 * through MediatR.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json.Linq;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Comment;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Comment
{
    public static class GenerateCommentAction
    {
        public class Request : IRequest<JObject>
        {
            public CommentDefinition Definition { get; set; }
            public Request(JObject definition)
            {
                Definition = definition.ToObject<CommentDefinition>();
            }
        }

        public class Handler : IRequestHandler<Request, JObject>
        {
            public Task<JObject> Handle(Request request, CancellationToken cancellationToken)
            {
                // The comment is set to string.Empty, not left null. On a required step,
                // ValidateCommentExecution's NotEmpty rule still rejects it until a comment is
                // entered.
                return Task.FromResult(JObject.FromObject(new CommentExecution()
                {
                    Statement = request.Definition.Statement,
                    Comment = string.Empty
                }));
            }
        }
    }
}
