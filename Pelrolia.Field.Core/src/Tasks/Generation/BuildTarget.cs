/*
 * Declares a MediatR request that takes a stove identifier through its constructor and is answered
 * with a TaskTargetDetails, the target type that BuildAdhocTask and BuildExecutionTask take in
 * their commands.
 */
using Pelrolia.Field.Core.Profile;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;

namespace Pelrolia.Field.Core.Tasks.Generation;

public static class BuildTarget
{
    public class Request : IRequest<TaskTargetDetails>
    {
        public Guid StoveId { get; set; }

        public Request(Guid stoveId)
        {
            StoveId = stoveId;
        }
    }

    public class Handler : IRequestHandler<Request, TaskTargetDetails>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task<TaskTargetDetails> Handle(Request request, CancellationToken cancellationToken)
        {
            return null;
        }
    }
}
