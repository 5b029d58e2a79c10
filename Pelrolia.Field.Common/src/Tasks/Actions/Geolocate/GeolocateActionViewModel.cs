/*
 * Backs a task step that captures the device's location. The constructor copies the step's
 * metadata and restores any saved coordinates from the step's JSON. Locate asks the mediator for a
 * current position, and Save writes the coordinates into a new step as JSON. Coordinates are held
 * as invariant-culture strings. LoadMap turns them into one pin and a 0.1 km map span, and IsValid
 * recomputes the flags that decide which status the view shows; both run after each coordinate
 * change so the map and flags stay in step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using static Pelrolia.Field.Core.Core.CurrentLocation;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Geolocate;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;

namespace Pelrolia.Field.Common.Tasks.Actions.Geolocate;

public partial class GeolocateActionViewModel : ObservableObject, IExecutionAction
{
    private readonly IMediator _mediator;
    [ObservableProperty] private string latitude;
    [ObservableProperty] private string longitude;
    [ObservableProperty] private ObservableCollection<Pin> pins;
    [ObservableProperty] private MapSpan mapRegion;
    [ObservableProperty] private bool isLocated;
    [ObservableProperty] private bool isNotLocated;
    [ObservableProperty] private string commandText;
    [ObservableProperty] private bool showNotRequired;
    [ObservableProperty] private bool showRequired;
    [ObservableProperty] private bool showCompleted;

    /// <summary>
    /// Pins is created before Load because LoadMap clears and fills it, and IsValid runs last so
    /// the flags reflect any restored coordinates.
    /// </summary>
    public GeolocateActionViewModel(TaskExecutionStep step, IMediator mediator)
    {
        _mediator = mediator;
        Pins = new ObservableCollection<Pin>();
        Action = step.ActionType;
        IsRequired = step.IsRequired;
        Order = step.Order;
        IsTouched = step.IsTouched;
        Load(step);
        IsValid();
    }

    public ActionTypeEnum Action { get; set; }
    public bool IsRequired { get; set; }
    public int Order { get; set; }
    public bool IsTouched { get; set; }
    public event EventHandler MapRegionChanged;


    [RelayCommand]
    async Task Locate()
    {
        // A null reply leaves the previous coordinates, map and flags unchanged.
        var result = await _mediator.Send(new Request());
        if (result is not null)
        {
            // Invariant culture keeps a dot as the decimal separator, matching the parse in
            // LoadMap, so 51.5 becomes "51.5" rather than "51,5".
            Longitude = result.Longitude.ToString(CultureInfo.InvariantCulture);
            Latitude = result.Latitude.ToString(CultureInfo.InvariantCulture);
            LoadMap();
            IsValid();
        }
    }

    private void LoadMap()
    {
        // Returns when either coordinate is blank, so a step with no saved location keeps an empty
        // pin list and the default region.
        if (string.IsNullOrWhiteSpace(Latitude) || string.IsNullOrWhiteSpace(Longitude))
            return;

        // Clearing first keeps at most one pin on the map.
        Pins.Clear();
        Pins.Add(new Pin
        {
            Label = "Current Location",
            Location = new Location(double.Parse(Latitude, CultureInfo.InvariantCulture), double.Parse(Longitude, CultureInfo.InvariantCulture))
        });
        MapRegion = MapSpan.FromCenterAndRadius(new Location(
            double.Parse(Latitude, CultureInfo.InvariantCulture), double.Parse(Longitude, CultureInfo.InvariantCulture)), Distance.FromKilometers(.1));
        // Raised after MapRegion is set, so handlers read the new region.
        MapRegionChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool IsValid()
    {
        IsLocated = !string.IsNullOrWhiteSpace(Latitude) && !string.IsNullOrWhiteSpace(Longitude);
        IsNotLocated = !IsLocated;
        CommandText = IsLocated ? "Update Location" : "Capture Location";
        // An optional step is valid even without a location, while a required step is valid only
        // once both coordinates are present.
        var isValid = !IsRequired || IsLocated;
        if (IsLocated)
        {
            ShowCompleted = true;
            ShowNotRequired = false;
            ShowRequired = false;
            return isValid;
        }

        // When not located, exactly one of the required and not-required badges is shown, chosen
        // by IsRequired.
        ShowRequired = IsRequired;
        ShowNotRequired = !IsRequired;
        return isValid;
    }

    public bool CheckCondition(JObject condition)
    {
        // Returns false for every condition.
        return false;
    }
    private void Load(TaskExecutionStep item)
    {
        // Without saved execution data, both coordinates keep their default values.
        if(item.ExecutionItem is null) return;
        var location = item.ExecutionItem.ToObject<GeolocateActionExecution>();
        Latitude = location?.Latitude;
        Longitude = location?.Longitude;
        LoadMap();
    }

    public TaskExecutionStep Save()
    {
        var step = new TaskExecutionStep()
        {
            ActionType = Action, IsRequired = IsRequired, Order = Order,
            IsTouched = IsTouched
        };
        var gps = new GeolocateActionExecution()
        {
            Latitude = Latitude,
            Longitude = Longitude
        };
        // The coordinates are stored as strings, the same form Load reads back.
        step.ExecutionItem = JObject.FromObject(gps);
        return step;
    }
}
