/*
 * Holds a single typed geometry, with no list of features.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Locations.Views;

public class PointSpatialData
{
    public string? Type { get; set; }
    public SpatialGeometry? Geometry { get; set; }
}
