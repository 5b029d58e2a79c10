/*
 * Produces the execution record for a technician's ad hoc task and caches it. The handler reads
 * the user's profile for its CompanyId and the template for TemplateId. It passes both, with the
 * target and ids, to the tasking engine's GenerateExecutionItem. It then marks the result as
 * technician ad hoc and hands it to UpdateExecutionItemCache before returning it.
 */
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Profile;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;

namespace Pelrolia.Field.Core.Tasks.Generation;

public static class BuildExecutionTask
{
    public class Command : IRequest<TaskExecutionItem>
    {
        public Guid              Id            { get; set; }
        public TaskTargetDetails Target        { get; set; }
        public Guid              TaskId        { get; set; }
        public Guid              TemplateId    { get; set; }
    }

    public class Handler : IRequestHandler<Command, TaskExecutionItem>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task<TaskExecutionItem> Handle(Command command, CancellationToken cancellationToken)
        {
            var profile  = await _mediator.Send(new GetProfile.Request(), cancellationToken);
            var template = await _mediator.Send(new Templates.GetAdhocTemplate.Request(command.TemplateId), cancellationToken);

            // Id and TaskId pass through unchanged: Id is given to the execution item, and TaskId
            // links it to its task.
            var executionItem = await _mediator.Send(new Pelrolia.Inventory.Tasking.Engine.Execution.GenerateExecutionItem.Request
            {
                Id         = command.Id,
                CompanyId  = profile.CompanyId,
                Target     = command.Target,
                TaskId     = command.TaskId,
                TaskTemplate = template,
            }, cancellationToken);

            // The flag is set before the cache update, so the item passed to the cache already
            // carries it.
            executionItem.IsTechnicianAdhoc = true;
            
            await _mediator.Send(new UpdateExecutionItemCache.Command(executionItem), cancellationToken);
            
            return executionItem;
        }
    }
}
