using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Comment;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Field.Common.Tasks.Actions.Comment;

/// <summary>
/// Represents a view model for a task execution step that displays a comment.
/// </summary>
public partial class CommentActionViewModel : ObservableObject, IExecutionAction
{
    /// <summary>
    /// Gets or sets a value indicating whether to show the "Not required" view.
    /// </summary>
    [ObservableProperty] private bool showNotRequired;
    
    /// <summary>
    /// Gets or sets a value indicating whether to show the "Required" view.
    /// </summary>
    [ObservableProperty] private bool showRequired;
    
    /// <summary>
    /// Gets or sets a value indicating whether to show the "Completed" view.
    /// </summary>
    [ObservableProperty] private bool showCompleted;
    
    /// <summary>
    /// Gets or sets the statement of the comment.
    /// </summary>
    [ObservableProperty] private string statement = null!;
    
    /// <summary>
    /// Gets or sets the entered comment.
    /// </summary>
    [ObservableProperty] private string comment = null!;
    
    /// <summary>
    /// Gets or sets a value indicating whether the step has a comment.
    /// </summary>
    [ObservableProperty] private bool hasComment;

    public CommentActionViewModel(TaskExecutionStep step)
    {
        Action = step.ActionType;
        IsRequired = step.IsRequired;
        Order = step.Order;
        IsTouched = step.IsTouched;
        Load(step);
        // Runs after Load so HasComment and the Show flags match the loaded comment; only the side
        // effects matter here, so the result is discarded.
        IsValid();
    }

    /// <summary>
    /// Gets or sets the current Action.
    /// </summary>
    public ActionTypeEnum Action { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the action is required.
    /// </summary>
    public bool IsRequired { get; set; }

    /// <summary>
    /// Gets or sets the Order.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the action is touched.
    /// </summary>
    public bool IsTouched { get; set; }

    public bool IsValid()
    {
        // Whitespace-only text counts as a comment, since only null or empty is rejected.
        HasComment = !string.IsNullOrEmpty(Comment);
        // Afterwards exactly one of the three Show flags is true.
        if (HasComment)
        {
            ShowCompleted = true;
            ShowNotRequired = false;
            ShowRequired = false;
        } else {
            ShowCompleted = false;
            ShowRequired = IsRequired;
            ShowNotRequired = !IsRequired;
        }

        // Optional steps are always valid; required ones need non-empty text.
        return !IsRequired || HasComment;
    }

    public bool CheckCondition(JObject condition)
    {
        return false;
    }

    private void Load(TaskExecutionStep item)
    {
        if (item.ExecutionItem == null) return;
        var commentAction = item.ExecutionItem.ToObject<CommentExecution>();

        Statement = commentAction?.Statement ?? null!;
        Comment = commentAction?.Comment ?? null!;
    }

    public TaskExecutionStep Save()
    {
        // Builds a fresh step instead of changing the one given to the constructor.
        var step = new TaskExecutionStep
        {
            ActionType = Action,
            IsRequired = IsRequired,
            Order = Order,
            IsTouched = IsTouched
        };

        var commentAction = new CommentExecution()
        {
            Statement = Statement,
            Comment = Comment
        };

        // Stored as a JObject, which Load reads back.
        step.ExecutionItem = JObject.FromObject(commentAction);

        return step;
    }
}
