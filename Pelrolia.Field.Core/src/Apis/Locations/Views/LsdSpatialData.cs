/*
 * Models a GeoJSON-style feature collection. Each feature has a geometry with a GeoJsonType,
 * coordinates kept as a raw JArray that accepts any nesting depth, and free-form properties in a
 * JObject.
 */
using System;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Locations.Views;

public class LsdSpatialData
{
    public string? Type { get; set; }

    public List<SpatialFeature>? Features { get; set; }
}

public class SpatialFeature
{
    public string? Type { get; set; }

    public SpatialGeometry? Geometry { get; set; }

    public Newtonsoft.Json.Linq.JObject? Properties { get; set; }
}

public class SpatialGeometry
{
    public GeoJsonType Type { get; set; }
    public Newtonsoft.Json.Linq.JArray? Coordinates { get; set; }
}
