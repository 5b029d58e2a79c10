/*
 * Code-behind for a view with a free-text entry and a numeric entry. When either entry gains
 * focus, it broadcasts a scroll request naming this view. When either loses focus, it broadcasts a
 * scroll request with null.
 */
using CommunityToolkit.Mvvm.Messaging;
using Pelrolia.Field.Common.Messaging;

namespace Pelrolia.Field.Common.Tasks.Actions.Verify;

public partial class VerifyActionView : ContentView
{
	public VerifyActionView()
	{
		InitializeComponent();

		VerifyFreeTextEntry.Focused += OnEditorFocused;
		VerifyFreeTextEntry.Unfocused += OnEditorUnfocused;

        VerifyNumericEntry.Focused += OnEditorFocused;
        VerifyNumericEntry.Unfocused += OnEditorUnfocused;

    }

	void OnEditorFocused(object sender, FocusEventArgs e)
	{
		// The default messenger delivers to any registered recipient, so this view needs no
		// reference to whatever handles scrolling.
		WeakReferenceMessenger.Default.Send(new ScrollToMessage(this));
    }

    void OnEditorUnfocused(object sender, FocusEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new ScrollToMessage(null));
    }
}
