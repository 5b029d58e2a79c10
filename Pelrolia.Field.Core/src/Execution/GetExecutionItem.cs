/*
 * Finds the execution item for a task by loading all execution items and returning the first whose
 * TaskId matches. It returns null when none match; when several match, list order decides which is
 * returned.
 */
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;

namespace Pelrolia.Field.Core.Execution;

public static class GetExecutionItem
{
    public class Request : IRequest<TaskExecutionItem>
    {
        public Guid TaskId { get; set; }
        
        public Request(Guid taskId)
        {
            TaskId = taskId;
        }
    }

    public class Handler : IRequestHandler<Request, TaskExecutionItem>
    {
        private readonly IMediator _mediator;
        
        public Handler(IMediator mediator)
        {
            _mediator = mediator;
            
        }

        public async Task<TaskExecutionItem> Handle(Request request, CancellationToken cancellationToken)
        {
            // The whole list is fetched on every lookup, and the filtering happens in memory.
            var items = await _mediator.Send(new GetExecutionItems.Request(), cancellationToken);

            return items
                .FirstOrDefault(x => x.TaskId == request.TaskId);
        }
    }
}
