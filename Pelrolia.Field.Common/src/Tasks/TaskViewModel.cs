/*
 * Turns one TaskMapItem into the text and colours shown on a task card. Initialize copies the
 * item's fields and runs its status through four switch helpers. Each result is assigned to a
 * property generated by [ObservableProperty], so views bound to the card are notified. The
 * generated Close command raises CloseItem for whoever hosts the card. The View and StartProgress
 * commands broadcast a SwitchContextMessage carrying the task's Id through the default
 * WeakReferenceMessenger, so Initialize has to run before either of them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Pelrolia.Field.Common.Messaging;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Tasks.Views;

namespace Pelrolia.Field.Common.Tasks;

public partial class TaskViewModel : ObservableObject
{
    public TaskViewModel()
    {
    }

    /// <summary>
    /// Holds the item passed to Initialize; View and StartProgress read its Id, so they throw
    /// NullReferenceException while it is unset.
    /// </summary>
    public TaskMapItem TaskModel { get; set; }

    /// <summary>
    /// Raised by Close with EventArgs.Empty; the null-conditional call does nothing when no handler
    /// is attached.
    /// </summary>
    public event EventHandler CloseItem;

    public void Initialize(TaskMapItem dto)
    {
        TaskModel = dto;

        Name = dto.Title;
        LocationName = dto.LocationName;
        Distance = dto.PrettyDistance;
        Description = dto.Description;
        // Each status helper ends in a discard arm, so an unlisted status shows "View" and
        // "UNKNOWN" in red text on a RedBg border instead of throwing.
        ActionText = GetHumanReadableAction(dto.Status);
        Status = GetHumanReadableStatus(dto.Status);
        StatusTextColor = GetStatusTextColor(dto.Status);
        BorderColor = GetBorderColor(dto.Status);
    }

    /// <summary>
    /// Completed, CanNotComplete and Rejected offer only "View", while Outstanding, Suspended and
    /// Assigned all offer "Start Progress".
    /// </summary>
    private string GetHumanReadableAction(TaskItemStatusEnum status)
    {
        return status switch
        {
            TaskItemStatusEnum.Completed => "View",
            TaskItemStatusEnum.Outstanding => "Start Progress",
            TaskItemStatusEnum.InProgress => "Continue Progress",
            TaskItemStatusEnum.Suspended => "Start Progress",
            TaskItemStatusEnum.CanNotComplete => "View",
            TaskItemStatusEnum.Rejected => "View",
            TaskItemStatusEnum.Assigned => "Start Progress",
            _ => "View",
        };
    }

    private Color GetStatusTextColor(TaskItemStatusEnum status)
    {
        return status switch
        {
            TaskItemStatusEnum.Completed => ColorHelper.Green,
            TaskItemStatusEnum.Outstanding => ColorHelper.Blue,
            TaskItemStatusEnum.InProgress => ColorHelper.Blue,
            TaskItemStatusEnum.Suspended => ColorHelper.Blue,
            TaskItemStatusEnum.CanNotComplete => ColorHelper.Red,
            TaskItemStatusEnum.Rejected => ColorHelper.Red,
            TaskItemStatusEnum.Assigned => ColorHelper.Blue,
            _ => ColorHelper.Red
        };
    }

    /// <summary>
    /// Outstanding gets the BlueBg shade, while InProgress, Suspended and Assigned get the plain
    /// Blue that the text colour uses.
    /// </summary>
    private Color GetBorderColor(TaskItemStatusEnum status)
    {
        return status switch
        {
            TaskItemStatusEnum.Completed => ColorHelper.GreenBg,
            TaskItemStatusEnum.Outstanding => ColorHelper.BlueBg,
            TaskItemStatusEnum.InProgress => ColorHelper.Blue,
            TaskItemStatusEnum.Suspended => ColorHelper.Blue,
            TaskItemStatusEnum.CanNotComplete => ColorHelper.RedBg,
            TaskItemStatusEnum.Rejected => ColorHelper.RedBg,
            TaskItemStatusEnum.Assigned => ColorHelper.Blue,
            _ => ColorHelper.RedBg
        };
    }

    private string GetHumanReadableStatus(TaskItemStatusEnum status)
    {
        return status switch
        {
            TaskItemStatusEnum.Completed => "COMPLETED",
            TaskItemStatusEnum.Outstanding => "OUTSTANDING",
            TaskItemStatusEnum.InProgress => "IN PROGRESS",
            TaskItemStatusEnum.Suspended => "SUSPENDED",
            TaskItemStatusEnum.CanNotComplete => "CAN NOT COMPLETE",
            TaskItemStatusEnum.Rejected => "REJECTED",
            TaskItemStatusEnum.Assigned => "ASSIGNED",
            _ => "UNKNOWN"
        };
    }

    [RelayCommand]
    public void Close()
    {
        CloseItem?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    public void View()
    {
        // Sends the same message as StartProgress; Send delivers it synchronously to every
        // recipient registered for SwitchContextMessage.
        WeakReferenceMessenger
            .Default
            .Send(new SwitchContextMessage(new SwitchContextEntity()
            {
                Context = ContextType.Task,
                Id = TaskModel.Id
            }));
    }

    /// <summary>
    /// The generated StartProgressCommand wraps this as an async command, but the body has no
    /// await, so the returned task is already complete once the message is sent.
    /// </summary>
    [RelayCommand]
    public async Task StartProgress()
    {
        WeakReferenceMessenger
            .Default
            .Send(new SwitchContextMessage(new SwitchContextEntity()
            {
                Context = ContextType.Task,
                Id = TaskModel.Id
            }));
    }

    /// <summary>
    /// Each field below becomes a public property whose setter raises PropertyChanged only when the
    /// new value differs.
    /// </summary>
    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private string _description;

    /// <summary>
    /// The generator derives LocationName from this field just as it does from the
    /// underscore-prefixed ones.
    /// </summary>
    [ObservableProperty]
    private string locationName;

    [ObservableProperty]
    private string _distance;

    [ObservableProperty]
    private string _status;

    [ObservableProperty]
    private Color _statusTextColor;

    [ObservableProperty]
    private Color _borderColor;

    [ObservableProperty]
    private string _actionText;
}
