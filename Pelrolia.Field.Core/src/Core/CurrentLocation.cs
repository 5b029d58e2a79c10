/*
 * Answers a MediatR request for the device location by passing it straight to the injected
 * LocationService.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Maui.Devices.Sensors;

namespace Pelrolia.Field.Core.Core;

public static class CurrentLocation
{
    public class Request : IRequest<Location>
    {
        public Request()
        {
        }
    }

    public class Handler : IRequestHandler<Request, Location>
    {
        private readonly LocationService locationService;

        public Handler(LocationService locationService)
        {
            this.locationService = locationService;
        }
        public Task<Location> Handle(Request request, CancellationToken cancellationToken)
        {
            return locationService.GetLocation();
        }
    }
}
