/*
 * Looks up one location by id. It sends the all-locations request and picks the match from the
 * returned list, so it reads the same cached data that request serves.
 */
using Pelrolia.Field.Core.Locations.Views;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Locations;

public static class GetLocation
{
    public class Request(Guid locationId) : IRequest<LocationMapItem>
    {
        public Guid LocationId { get; set; } = locationId;
    }

    public class Handler(IMediator mediator) : IRequestHandler<Request, LocationMapItem>
    {
        public async Task<LocationMapItem> Handle(Request request, CancellationToken cancellationToken)
        {
            var locations = await mediator.Send(new GetLocations.Request(), cancellationToken);
            // Returns the default value when no location has the requested id.
            return locations.FirstOrDefault(x => x.Id == request.LocationId);
        }
    }
}
