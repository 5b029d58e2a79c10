using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace Pelrolia.Field.App.Handlers;

/// <summary>
/// The Android map handler: draws the pins as markers it keeps, so the click listeners find the
/// marker that was tapped. Android-only.
/// </summary>
public class FieldMapHandler : MapHandler
{
    public static new IPropertyMapper<IMap, IMapHandler> Mapper = new PropertyMapper<IMap, IMapHandler>(MapHandler.Mapper)
    {
        [nameof(IMap.Pins)] = MapPins
    };

    public FieldMapHandler() : base(Mapper)
    {
    }

    public List<Marker> Markers { get; } = new();

    public Map Element => (Map)VirtualView;

    protected override void ConnectHandler(MapView platformView)
    {
        base.ConnectHandler(platformView);

        // The pins are drawn once the GoogleMap is ready.
        platformView.GetMapAsync(new MapCallbackHandler(this));
    }

    private static void MapPins(IMapHandler handler, IMap map)
    {
        if (handler is not FieldMapHandler fieldHandler || fieldHandler.Map is null)
            return;

        foreach (var marker in fieldHandler.Markers)
            marker.Remove();
        fieldHandler.Markers.Clear();

        foreach (var pin in map.Pins)
        {
            fieldHandler.Markers.Add(fieldHandler.Map.AddMarker(new MarkerOptions()
                .SetTitle(pin.Label)
                .SetSnippet(pin.Address)
                .SetPosition(new LatLng(pin.Location.Latitude, pin.Location.Longitude))));
        }

        fieldHandler.Map.SetOnMarkerClickListener(new CustomMarkerClickListener(fieldHandler));
    }
}
