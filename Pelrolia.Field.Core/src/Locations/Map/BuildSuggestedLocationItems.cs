/*
 * Turns the field locations from GetLocations into map suggestion items, each holding its
 * straight-line distance from a requested latitude and longitude and a rounded display text. The
 * handler sends GetLocations through the mediator, then filters and projects the results, then
 * fills in DisplayDistance. It stores the list in the local Akavache cache under Key with a
 * one-hour expiry, then returns the same list.
 */
using Akavache;
using MediatR;
using Microsoft.Maui.Devices.Sensors;
using Pelrolia.Field.Core.Locations.Views;
using Pelrolia.Field.Core.Core.Views;
using Pelrolia.Field.Core.Locations;

namespace Pelrolia.Field.Core.Locations.Map;

public static class BuildSuggestedLocationItems
{
    /// <summary>
    /// Cache key for the suggestion list; each run overwrites it, and the entry expires one hour
    /// after it is written.
    /// </summary>
    public const string Key = "location-suggestions";
    public class Request : IRequest<List<SuggestedMapItem<LocationMapItem>>>
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Handler : IRequestHandler<Request, List<SuggestedMapItem<LocationMapItem>>>
    {
        private readonly IMediator _mediator;

        public Handler(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        /// <summary>
        /// An empty GetLocations result, or one where no location has a marker, yields an empty
        /// list, which is still cached and returned.
        /// </summary>
        public async Task<List<SuggestedMapItem<LocationMapItem>>> Handle(Request request, CancellationToken cancellationToken)
        {
            var fieldLocations = await _mediator.Send(new GetLocations.Request(), cancellationToken);

            // Distance is straight-line kilometres from the requested position to each marker, and
            // the list keeps the order GetLocations returned. A location without a marker has no
            // position to measure from, so it is not suggested.
            var locationLookups = fieldLocations.Where(x => x.Marker != null).Select(x => new SuggestedMapItem<LocationMapItem>()
            {
                Longitude = x.Marker.Longitude,
                Latitude = x.Marker.Latitude,
                Id = x.Id,
                Name = x.Identifier ?? "",
                Distance = Location.CalculateDistance(request.Latitude, request.Longitude, x.Marker.Latitude, x.Marker.Longitude, DistanceUnits.Kilometers),
                ItemType = ItemTypeEnum.Location,
                Item = x
                
            }).ToList();
            
            locationLookups.ForEach(x =>
            {
                // Math.Round defaults to rounding halves to the even number, so 2.5 km shows as "2
                // KM", 3.5 km as "4 KM" and 3.4 km as "3 KM".
                x.DisplayDistance = $"{Math.Round(x.Distance)} KM";
            });
            
            // Save to local cache
            await BlobCache.LocalMachine.InsertObject(Key, locationLookups, DateTimeOffset.Now.AddHours(1));

            return locationLookups;
        }
    }
}
