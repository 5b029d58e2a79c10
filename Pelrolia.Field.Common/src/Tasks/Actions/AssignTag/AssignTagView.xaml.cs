/*
 * Keeps a map control in step with an AssignTagViewModel: once the binding context becomes one,
 * the map moves to its region and shows its pins, and each later MapRegionChanged event repeats
 * both steps.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls.Maps;

namespace Pelrolia.Field.Common.Tasks.Actions.AssignTag;

public partial class AssignTagView : ContentView
{
    public AssignTagView()
    {
        InitializeComponent();
        this.BindingContextChanged += AssignTagView_BindingContextChanged;
    }

    private void AssignTagView_BindingContextChanged(object sender, EventArgs e)
    {
        var viewModel = this.BindingContext as AssignTagViewModel;
        if (viewModel == null)
        {
            return;
        }

        if (viewModel.MapRegion != null)
        {
            PelroliaMap.MoveToRegion(viewModel.MapRegion);
        }

        UpdatePins(viewModel.Pins);

        // The handler captures this view model, so later region changes re-center the map and
        // reload its current pins.
        viewModel.MapRegionChanged += (s, args) =>
        {
            PelroliaMap.MoveToRegion(viewModel.MapRegion);
            UpdatePins(viewModel.Pins);
        };
    }

    private void UpdatePins(ObservableCollection<Pin> pins)
    {
        // Clearing first makes the map show only the given collection instead of adding to earlier
        // pins.
        PelroliaMap.Pins.Clear();
        foreach (var pin in pins)
        {
            PelroliaMap.Pins.Add(pin);
        }
    }
}
