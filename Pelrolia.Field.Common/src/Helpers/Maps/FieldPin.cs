/*
 * Map pin that carries a field id and a task status and chooses its marker image from that status.
 * Both the constructor and UpdateStatus store the status and then recompute the image, so the
 * marker always matches the current status.
 */
using Pelrolia.Field.Core.Tasks.Views;
using Microsoft.Maui.Controls.Maps;

namespace Pelrolia.Field.Common.Helpers.Maps;

public class FieldPin : Pin
{
    public Guid FieldId { get; set; }
    public TaskItemStatusEnum ItemStatus { get; set; }

    /// <summary>
    /// A bindable property, so bindings are notified each time the marker image changes.
    /// </summary>
    public static readonly BindableProperty ImageSourceProperty =
        BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(FieldPin));

    public ImageSource? ImageSource
    {
        get => (ImageSource?)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public FieldPin(TaskItemStatusEnum itemStatus)
    {
        ItemStatus = itemStatus;
        SetImageSource();
    }

    public void UpdateStatus(TaskItemStatusEnum itemStatus)
    {
        ItemStatus = itemStatus;
        SetImageSource();
    }

    private void SetImageSource()
    {
        // Both error statuses share one marker, and any status not listed falls back to the
        // default pin.
        ImageSource = ItemStatus switch
        {
            TaskItemStatusEnum.Complete => ImageSource.FromFile("marker_success.png"),
            TaskItemStatusEnum.Syncing => ImageSource.FromFile("marker_syncing.png"),
            TaskItemStatusEnum.SyncError => ImageSource.FromFile("marker_error.png"),
            TaskItemStatusEnum.SubmissionError => ImageSource.FromFile("marker_error.png"),
            _ => ImageSource.FromFile("marker_pin.png")
        };
    }
}
