/*
 * Starts a technician's ad hoc task by sending four commands in order and reading the device
 * location once. After CompleteAdhocTask handles the item, the task's routes are cleared and the
 * current location is read. That single reading becomes both the first route point and the task's
 * position.
 */
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Tasks.Generation;

public static class StartAdhocTask
{
    public class Command : IRequest
    {
        public TaskExecutionDirtyItem ExecutionItem { get; set; }

        public Command(TaskExecutionDirtyItem executionItem)
        {
            ExecutionItem = executionItem;
        }
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly IMediator                    _mediator;
        private readonly ILogger<Handler>             _logger;
        private readonly IConnectivityService         _connectivityService;

        public Handler(IMediator mediator, ILogger<Handler> logger, IConnectivityService connectivityService)
        {
            _mediator             = mediator;
            _logger               = logger;
            _connectivityService  = connectivityService;
        }

        public async Task Handle(Command command, CancellationToken cancellationToken)
        {
            var executionItem = command.ExecutionItem;

            // Each Send is awaited before the next starts, so later steps see the state the
            // earlier ones left, and an exception from any step stops the ones after it.
            await _mediator.Send(new CompleteAdhocTask.Command
            {
                Item = executionItem
            }, cancellationToken);

            //CLEAR ANY PREVIOUS ROUTES
            await _mediator.Send(new ClearTaskRoutes.Command(executionItem.TaskId), cancellationToken);
            
            // One location reading feeds both AddTaskRoute and SetTaskPosition, so the route's
            // first point and the task position agree.
            var currentLocation = await _mediator.Send(new Core.CurrentLocation.Request(), cancellationToken);

            //ADD ROUTE
            await _mediator.Send(new AddTaskRoute.Command
            {
                TaskId = executionItem.TaskId,
                Timestamp = executionItem.StartDate,
                Latitude = currentLocation.Latitude,
                Longitude = currentLocation.Longitude
            }, cancellationToken);
            
            //SET TASK POSITION
            await _mediator.Send(new SetTaskPosition.Command
            {
                TaskId = executionItem.TaskId,
                Latitude = currentLocation.Latitude,
                Longitude = currentLocation.Longitude
            }, cancellationToken);
        }
    }
}
