// Stand-in for Microsoft.Maui.Maps (MapSpan, Distance, MapType): plain values, no map renderer.
using Microsoft.Maui.Devices.Sensors;

namespace Microsoft.Maui.Maps;

public enum MapType { Street, Satellite, Hybrid }

public readonly record struct Distance(double Meters)
{
    public double Kilometers => Meters / 1000;
    public static Distance FromKilometers(double kilometers) => new(kilometers * 1000);
}

/// <summary>
/// Only centre and radius; MAUI's MapSpan also has degree spans.
/// </summary>
public sealed class MapSpan
{
    MapSpan(Location center, Distance radius) { Center = center; Radius = radius; }

    public Location Center { get; }
    public Distance Radius { get; }

    public static MapSpan FromCenterAndRadius(Location center, Distance radius) => new(center, radius);
}
