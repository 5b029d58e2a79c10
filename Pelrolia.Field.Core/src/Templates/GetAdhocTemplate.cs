/*
 * Finds one ad hoc template by id by fetching the whole list through GetAdhocTemplates and picking
 * from it.
 */
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;

namespace Pelrolia.Field.Core.Templates;

public static class GetAdhocTemplate
{
    public class Request : IRequest<TaskTemplate>
    {
        public Guid TemplateId { get; set; }

        public Request(Guid templateId)
        {
            TemplateId = templateId;
        }
    }

    public class Handler : IRequestHandler<Request, TaskTemplate>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task<TaskTemplate> Handle(Request request, CancellationToken cancellationToken)
        {
            var templates = await _mediator.Send(new Templates.GetAdhocTemplates.Request(), cancellationToken);

            // Returns the first template whose Id matches, or null when none does; with duplicate
            // ids the earliest in the list wins.
            return templates.FirstOrDefault(x => x.Id == request.TemplateId);
        }
    }
}
