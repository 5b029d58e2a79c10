/*
 * Handles taps on a map info window by finding the marker with the same Id among the handler's
 * markers and showing its info window.
 */
using Android.Gms.Maps;

namespace Pelrolia.Field.App.Handlers;

public class CustomInfoWindowClickListener : Java.Lang.Object, GoogleMap.IOnInfoWindowClickListener
{
    private readonly FieldMapHandler _mapHandler;

    public CustomInfoWindowClickListener(FieldMapHandler mapHandler)
    {
        _mapHandler = mapHandler;
    }

    public void OnInfoWindowClick(Android.Gms.Maps.Model.Marker marker)
    {
        _mapHandler.Markers.FirstOrDefault(x => x.Id == marker.Id).ShowInfoWindow();
    }
}
