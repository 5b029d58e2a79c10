/*
 * MAUI content view whose layout comes entirely from its paired XAML.
 */
using Microsoft.Maui.Controls;

namespace Pelrolia.Field.Common.Tasks.CompletionDetails;

public partial class TaskCompletedDetails : ContentView
{
	public TaskCompletedDetails()
	{
		// Builds the XAML-declared controls; named elements are null before this runs.
		InitializeComponent();
	}
}
