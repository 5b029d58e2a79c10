/*
 * Changes a task's status by stamping it with the device's current location, the caller's reason
 * and a distance from the location service, then saving it through UpdateTaskCache. The current
 * location is fetched before the task itself is loaded.
 */
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Tasks.Views;
using MediatR;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public static class UpdateTaskStatus
{
    public class Request : IRequest
    {
        public Guid TaskId { get;  }
        public string Reason { get; set; }

        public TaskItemStatusEnum Status { get; set; }
        public Request(Guid taskId, TaskItemStatusEnum status)
        {
            TaskId = taskId;
            Status = status;
        }
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly IMediator _mediator;
        private readonly LocationService _locationService;

        public Handler(IMediator mediator, LocationService locationService)
        {
            _mediator = mediator;
            _locationService = locationService;
        }

        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            var currentLocation = await _mediator.Send(new CurrentLocation.Request(),cancellationToken);
            var task = await _mediator.Send(new GetTask.Request(request.TaskId), cancellationToken);
            task.Status = request.Status;
            task.Latitude = currentLocation.Latitude;
            task.Longitude = currentLocation.Longitude;
            // Reason is set outside the constructor, so a caller that leaves it unset writes null
            // over any earlier reason.
            task.Reason = request.Reason;
            // The coordinates were overwritten just above, so the location passed here is the
            // current position, not the task's earlier one.
            var (distance, prettydistance) = _locationService.GetDistanceInfo(new Microsoft.Maui.Devices.Sensors.Location(task.Latitude, task.Longitude));
            task.Distance = distance;
            task.PrettyDistance = prettydistance;

            //Update cache
            await _mediator.Send(new UpdateTaskCache.Request(task), cancellationToken);
        }
    }
}
