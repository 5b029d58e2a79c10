/*
 * The nine GeoJSON type names, numbered implicitly from zero in declaration order, so Point is the
 * default.
 */
namespace Pelrolia.Field.Core.Apis.Locations.Views
{
    public enum GeoJsonType
    {
        Point,
        LineString,
        Polygon,
        MultiPoint,
        MultiLineString,
        MultiPolygon,
        GeometryCollection,
        Feature,
        FeatureCollection
    }
}
