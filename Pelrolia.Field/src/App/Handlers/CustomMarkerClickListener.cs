/*
 * Handles taps on map markers by opening the tapped marker's info window directly and consuming
 * the tap.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Pelrolia.Field.Core.Models.Maps;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps.Handlers;

namespace Pelrolia.Field.App.Handlers;

public class CustomMarkerClickListener : Java.Lang.Object, GoogleMap.IOnMarkerClickListener
{
    private readonly FieldMapHandler _mapHandler;

    public CustomMarkerClickListener(FieldMapHandler mapHandler)
    {
        _mapHandler = mapHandler;
    }

    public bool OnMarkerClick(Android.Gms.Maps.Model.Marker marker)
    {
        var pin = _mapHandler.Markers.FirstOrDefault(x => x.Id == marker.Id);
        marker.ShowInfoWindow();
        // Returning true tells Google Maps the click is handled, so its default camera move and
        // info window display are skipped.
        return true;
    }
}
