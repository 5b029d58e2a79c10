/*
 * Once the Google map is ready, applies the element's pins, attaches the info-window click
 * listener and hides the zoom buttons.
 */
using Android.Gms.Maps;
using Android.Util;

namespace Pelrolia.Field.App.Handlers;

public class MapCallbackHandler : Java.Lang.Object, IOnMapReadyCallback
{
    private readonly FieldMapHandler _mapHandler;

    public MapCallbackHandler(FieldMapHandler mapHandler)
    {
        _mapHandler = mapHandler;
    }

    public void OnMapReady(GoogleMap googleMap)
    {
        // Runs the handler's Pins mapping again now that a map exists.
        _mapHandler.UpdateValue(nameof(_mapHandler.Element.Pins));


        _mapHandler.Map?.SetOnInfoWindowClickListener(new CustomInfoWindowClickListener(_mapHandler));
        googleMap.UiSettings.ZoomControlsEnabled = false;
    }
}
