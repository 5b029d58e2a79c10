/*
 * Looks up one task by id by sending a default GetTasks request through the mediator and picking
 * the matching item, so it shares that handler's caching, ad hoc merging and offline behaviour.
 */
using System.Diagnostics.CodeAnalysis;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Authentication;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Core.Tasks.FieldTasks;

[ExcludeFromCodeCoverage]
public static class GetTask
{
    public class Request : IRequest<TaskMapItem>
    {
        public Guid Id { get; set; }

        public Request(Guid id)
        {
            Id = id;
        }
    }

    public class Handler(IMediator mediator)
        : IRequestHandler<Request, TaskMapItem>
    {
        public async Task<TaskMapItem> Handle(Request request, CancellationToken cancellationToken)
        {
            var tasks = await mediator.Send(new GetTasks.Request(), cancellationToken);

            // Returns null when neither the server tasks nor the ad hoc tasks contain this id.
            return tasks.FirstOrDefault(x => x.Id == request.Id);
        }
    }
}
