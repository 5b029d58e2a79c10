/*
 * Derives a single marker coordinate for a LocationItem from its GeoJSON-style SpatialData. Point
 * locations read one coordinate pair. LSD locations take the area centroid of the first polygon
 * ring. Most parse failures and unknown location types give null instead of an exception.
 */
using Pelrolia.Field.Core.Apis.Locations.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrolia.Field.Core.Locations;

public static class LocationHelpers
{
    /// <summary>
    /// Any type other than Point and LSD gives null, so callers must handle a location without a
    /// marker.
    /// </summary>
    public static SpatialCoordinate BuildMarker(this LocationItem location)
    {
        switch(location.LocationType)
        {
            case LocationTypeEnum.Point:
                {
                    return location.GetPoint();
                }
            case LocationTypeEnum.LSD:
                {
                    return location.GetPolygonCentroid();
                }
            default:
                {
                    return null;
                }
        }
    }

    /// <summary>
    /// Coordinates are in GeoJSON order: index 0 is longitude and index 1 is latitude. The
    /// conversion of SpatialData itself happens before the try, so only the reading of coordinates
    /// is guarded.
    /// </summary>
    public static SpatialCoordinate GetPoint(this LocationItem location)
    {
        var pointSpatialData = location.SpatialData.ToObject<PointSpatialData>();

        try
        {
            return new SpatialCoordinate
            {
                Latitude = pointSpatialData.Geometry.Coordinates[1].ToObject<double>(),
                Longitude = pointSpatialData.Geometry.Coordinates[0].ToObject<double>()
            };
        }
        catch(Exception ex)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Uses the shoelace centroid formula. The modulo pairs the last vertex with the first. A ring
    /// that repeats its first point at the end adds a zero cross term, so the result is unchanged.
    /// </summary>
    public static SpatialCoordinate GetPolygonCentroid(this LocationItem location)
    {
        try
        {
            var polygon = location.SpatialData.ToObject<LsdSpatialData>().GetPolygon();

            if (!polygon.Any())
            {
                return null;
            }

            double area = 0.0, cx = 0.0, cy = 0.0;
            int n = polygon.Count;

            for (int i = 0; i < n; i++)
            {
                var p1 = polygon[i];
                var p2 = polygon[(i + 1) % n];

                // This cross product is twice the signed area of the triangle formed with the
                // origin, so area ends as 2A and dividing by 3*area divides by 6A. Unit square
                // (0,0),(1,0),(1,1),(0,1): area=2, cx=3, cy=3, giving a centroid of (0.5, 0.5). A
                // clockwise ring flips every sign, and the signs cancel out.
                double cross = (p1.Longitude * p2.Latitude) - (p2.Longitude * p1.Latitude);
                area += cross;

                cx += (p1.Longitude + p2.Longitude) * cross;
                cy += (p1.Latitude + p2.Latitude) * cross;
            }

            // Collinear points or a single repeated point give zero area, which would otherwise
            // divide by zero.
            if (area == 0.0)
            {
                return null;
            }

            cx /= (3 * area);
            cy /= (3 * area);

            return new SpatialCoordinate
            {
                Latitude = cy,
                Longitude = cx
            };
        }
        catch(Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads only the first ring of the first feature. Other features and any further rings are
    /// ignored, and an empty feature list throws.
    /// </summary>
    public static List<SpatialCoordinate> GetPolygon(this LsdSpatialData lsdSpatialData)
    {
        return lsdSpatialData.Features[0].Geometry.Coordinates[0]
            .Select(x => new SpatialCoordinate { Latitude = x[1].ToObject<double>(), Longitude = x[0].ToObject<double>() })
            .ToList();
    }
}
