/*
 * Looks up one anchor by id by reusing the full anchor list: the handler sends a
 * GetAnchors.Request through the mediator and picks the matching entry, so pipeline behaviors
 * registered for GetAnchors also run here.
 */
using MediatR;
using Pelrolia.Field.Core.Apis.Anchors.Views;

namespace Pelrolia.Field.Core.Anchors
{
    public static class GetAnchor
    {
        public class Request : IRequest<AnchorView>
        {
            public Guid AnchorId { get; set; }

            public Request(Guid anchorId)
            {
                AnchorId = anchorId;
            }
        }

        public class Handler : IRequestHandler<Request, AnchorView>
        {
            private readonly IMediator _mediator;
            public Handler(IMediator mediator)
            {
                _mediator = mediator;
            }

            public async Task<AnchorView> Handle(Request request, CancellationToken cancellationToken)
            {
                var response = await _mediator.Send(new GetAnchors.Request(), cancellationToken);

                // The first match wins, and with no match the default value is returned rather
                // than an error.
                return response.FirstOrDefault(x => x.Id == request.AnchorId);
            }
        }
    }
}
