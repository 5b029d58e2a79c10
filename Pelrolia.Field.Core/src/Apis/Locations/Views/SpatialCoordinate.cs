/*
 * A latitude and longitude pair held as doubles.
 */
namespace Pelrolia.Field.Core.Apis.Locations.Views;

public class SpatialCoordinate
{
    public double Latitude { get; set; }

    public double Longitude { get; set; }
}
