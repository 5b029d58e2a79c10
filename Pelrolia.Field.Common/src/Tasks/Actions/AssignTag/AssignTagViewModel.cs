/*
 * Backs a task step that links a scanned tag to the device's current position. The constructor
 * copies the step's settings, restores any saved tag and coordinates from the step's JSON, then
 * evaluates validity. Scan shows the QR popup and takes a Guid result as the tag. It then asks the
 * mediator for the current location, redraws the single map pin and rechecks validity. Save writes
 * the same fields into a new step. Coordinates are held as invariant-culture strings and parsed
 * only when the map is drawn.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Common.QrCode;
using static Pelrolia.Field.Core.Core.CurrentLocation;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.AssignTag;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Field.Common.Tasks.Actions.AssignTag;

public partial class AssignTagViewModel : ObservableObject, IExecutionAction
{
    private readonly IMediator _mediator;
    private readonly IPopupService _popupService;

    [ObservableProperty] private Guid? tagId;
    [ObservableProperty] private string latitude = null!;
    [ObservableProperty] private string longitude = null!;
    [ObservableProperty] private ObservableCollection<Pin> pins = null!;
    [ObservableProperty] private MapSpan mapRegion = null!;
    [ObservableProperty] private bool isLocated;
    [ObservableProperty] private bool isNotLocated;
    [ObservableProperty] private string commandText = null!;
    [ObservableProperty] private bool showNotRequired;
    [ObservableProperty] private bool showRequired;
    [ObservableProperty] private bool showCompleted;

    public AssignTagViewModel(TaskExecutionStep step, IMediator mediator, IPopupService popupService)
    {
        _mediator = mediator;
        _popupService = popupService;
        Pins = [];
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

    private void LoadMap()
    {
        // The map is drawn only when both coordinates are present; otherwise the pins and region
        // keep their previous values.
        if (string.IsNullOrWhiteSpace(Latitude)) return;
        if (string.IsNullOrWhiteSpace(Longitude)) return;

        // Clearing first keeps at most one pin, the latest location.
        Pins.Clear();

        Pins.Add(new Pin
        {
            Label = "Current Location",
            Location = new Location(double.Parse(Latitude, CultureInfo.InvariantCulture), double.Parse(Longitude, CultureInfo.InvariantCulture))
        });

        // Centers the view on the pin with a 0.1 km radius, then raises MapRegionChanged so a
        // subscriber can react to the new region.
        MapRegion = MapSpan.FromCenterAndRadius(new Location(double.Parse(Latitude!, CultureInfo.InvariantCulture), double.Parse(Longitude!, CultureInfo.InvariantCulture)),
            Distance.FromKilometers(0.1));
        MapRegionChanged?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task Scan()
    {
        var result = await _popupService.ShowPopupAsync<QRCodePopupViewModel>();

        // A cancelled popup or a non-Guid result leaves the previous tag and location untouched.
        if (result is not Guid code) return;

        TagId = code;
        // If the location request yields null, the new TagId is kept, but the coordinates and map
        // are not updated and IsValid is not rerun, so the status flags still reflect the earlier
        // state.
        var location = await _mediator.Send(new Request());
        if (location == null) return;

        Longitude = location.Longitude.ToString(CultureInfo.InvariantCulture);
        Latitude = location.Latitude.ToString(CultureInfo.InvariantCulture);
        LoadMap();
        IsValid();
    }

    public bool CheckCondition(JObject condition)
    {
        return false;
    }

    public bool IsValid()
    {
        // Located needs a tag plus both coordinates; for example, a tag with an empty Latitude
        // counts as not located.
        IsLocated = TagId.HasValue && !string.IsNullOrWhiteSpace(Latitude) && !string.IsNullOrWhiteSpace(Longitude);
        IsNotLocated = !IsLocated;
        CommandText = IsLocated ? "Re-scan Tag" : "Scan Tag";
        
        // Optional steps are valid even when nothing has been scanned; required steps are valid
        // only once located.
        var isValid = !IsRequired || IsLocated;
        if (IsLocated)
        {
            ShowCompleted = true;
            ShowNotRequired = false;
            ShowRequired = false;
        }
        else
        {
            // ShowCompleted is not reset in this branch, so once it is set to true it stays true.
            ShowRequired = IsRequired;
            ShowNotRequired = !IsRequired;
        }
        
        return isValid;
    }

    private void Load(TaskExecutionStep item)
    {
        // A step without saved data keeps the constructor defaults: no tag, null coordinates and
        // an empty pin list.
        if (item.ExecutionItem == null) return;

        var action = item.ExecutionItem.ToObject<AssignTagExecution>();
        TagId = action?.TagId;
        Latitude = action?.Latitude;
        Longitude = action?.Longitude;
        LoadMap();
    }

    public TaskExecutionStep Save()
    {
        // Builds a new step rather than changing the one passed in. ExecutionItem holds the
        // AssignTagExecution serialized as a JObject, the same form Load reads back.
        var task = new TaskExecutionStep
        {
            ActionType = Action,
            IsRequired = IsRequired,
            Order = Order,
            IsTouched = IsTouched
        };
        var action = new AssignTagExecution
        {
            TagId = TagId,
            Latitude = Latitude,
            Longitude = Longitude
        };
        task.ExecutionItem = JObject.FromObject(action);
        return task;
    }
}
