using CommunityToolkit.Mvvm.Messaging;
using Pelrolia.Field.Common.Messaging;

namespace Pelrolia.Field.Common.Tasks.Actions.Comment;

/// <summary>
/// Represents a view for the Comment actions.
/// </summary>
public partial class CommentActionView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CommentActionView" /> class.
    /// </summary>
    /// <remarks>
    /// Subscribes to the Focused and Unfocused events of the CommentEditor.
    /// </remarks>
    public CommentActionView()
    {
        InitializeComponent();
        CommentEditor.Focused += OnEditorFocused;
        CommentEditor.Unfocused += OnEditorUnfocused;
    }
    
    /// <summary>
    /// Triggered when the Editor gets focus.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnEditorFocused(object? sender, FocusEventArgs e)
    {
        // Passes this view so a ScrollToMessage recipient can bring the editor into view while
        // typing.
        WeakReferenceMessenger.Default.Send(new ScrollToMessage(this));
    }
    
    /// <summary>
    /// Triggered when the Editor loses focus.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnEditorUnfocused(object? sender, FocusEventArgs e)
    {
        // Sends null instead of this view, so recipients can tell when editing ends.
        WeakReferenceMessenger.Default.Send(new ScrollToMessage(null));
    }
}
