/*
 * Mirrors a geolocate view model onto the map: on each new binding context, and on each region
 * change the model reports, the map moves to the model's region and redraws its pins.
 */
using Microsoft.Maui.Maps;

namespace Pelrolia.Field.Common.Tasks.Actions.Geolocate;

public partial class GeolocateActionView : ContentView
{
    public GeolocateActionView()
	{
		InitializeComponent();
        BindingContextChanged += GeolocateActionView_BindingContextChanged;
    }

    private void GeolocateActionView_BindingContextChanged(object sender, EventArgs e)
    {
        var viewModel = BindingContext as GeolocateActionViewModel;
        if (viewModel == null)
        {
            return;
        }
        // A null region leaves the map where it is, but the pins are still shown.
        if (viewModel.MapRegion != null)
        {
            PelroliaMap.MoveToRegion(viewModel.MapRegion);
        }
        UpdatePins(viewModel.Pins);

        if (viewModel != null)
        {
            viewModel.MapRegionChanged += (s, args) =>
            {
                PelroliaMap.MoveToRegion(viewModel.MapRegion);
                UpdatePins(viewModel.Pins);
            };
        }
    }

    private void UpdatePins(System.Collections.ObjectModel.ObservableCollection<Microsoft.Maui.Controls.Maps.Pin> pins)
    {
        // Clearing first makes the map show exactly the given pins rather than adding to earlier
        // ones.
        PelroliaMap.Pins.Clear();
        foreach (var pin in pins)
        {
            PelroliaMap.Pins.Add(pin);
        }
    }
}
