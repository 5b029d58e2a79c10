/*
 * Lists the tasks that belong to one location by sending the all-tasks request and filtering its
 * results in memory.
 */
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Locations;

public static class GetLocationTasks
{
    public class Request(Guid locationId) : IRequest<List<TaskMapItem>>
    {
        public Guid LocationId { get; set; } = locationId;
    }

    public class Handler(IMediator mediator) : IRequestHandler<Request, List<TaskMapItem>>
    {
        public async Task<List<TaskMapItem>> Handle(Request request, CancellationToken cancellationToken)
        {
            var tasks = await mediator.Send(new Tasks.FieldTasks.GetTasks.Request(), cancellationToken);
            // Task location ids are strings, so the Guid is turned into its default lowercase
            // hyphenated text and compared by exact string equality. An empty list is returned
            // when nothing matches.
            return tasks.Where(x => x.LocationId == request.LocationId.ToString()).ToList();
        }
    }
}
