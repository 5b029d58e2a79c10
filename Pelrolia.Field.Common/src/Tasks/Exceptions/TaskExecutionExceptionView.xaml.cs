/*
 * Wraps a task execution exception for editing in a MAUI view. The view model copies the
 * exception's fields in, exposes name, description and triggered state as change-notifying
 * properties, and rebuilds a new exception from the current values on Save.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Microsoft.Maui.Controls.Xaml;
using Newtonsoft.Json.Linq;
using Color = Microsoft.Maui.Graphics.Color;


namespace Pelrolia.Field.Common.Tasks.Exceptions;

public partial class TaskExecutionExceptionView : ContentView
{
    public TaskExecutionExceptionView()
    {
        InitializeComponent();
    }
}

public partial class TaskExecutionExceptionViewModel : ObservableObject
{
    /// <summary>
    /// The ObservableProperty attribute generates a public Name property that raises change
    /// notifications; the constructor and Save use that property.
    /// </summary>
    [ObservableProperty]

    private string name;
    [ObservableProperty]

    private string description;
    [ObservableProperty]

    private bool triggered;

    public TaskExecutionExceptionViewModel(TaskExecutionException exception)
    {
        Id = exception.Id;
        Name = exception.Name;
        Description = exception.Description;
        Triggered = exception.Triggered;
        Condition = exception.Condition;
        Severity = exception.Severity;
    }

    /// <summary>
    /// Id and Severity are private, so bindings cannot edit them, but Save still passes them
    /// through unchanged.
    /// </summary>
    private Guid Id { get; set; }

    public JObject Condition { get; set; }

    private ExecutionExceptionSeverity Severity { get; set; }

    /// <summary>
    /// Returns a new exception instead of changing the one passed in, though Condition is the same
    /// JObject instance, not a copy.
    /// </summary>
    public TaskExecutionException Save()
    {
        return new TaskExecutionException
        {
            Id = this.Id,
            Name = this.Name,
            Description = this.Description,
            Condition = this.Condition,
            Triggered = this.Triggered,
            Severity = this.Severity
        };
    }
}
