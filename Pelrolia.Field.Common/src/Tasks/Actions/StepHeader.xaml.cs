/*
 * A MAUI content view whose constructor only loads its XAML layout.
 */
using Microsoft.Maui.Controls;

namespace Pelrolia.Field.Common.Tasks.Actions;

public partial class StepHeader : ContentView
{
	public StepHeader()
	{
		// Builds the child elements declared in the paired XAML markup.
		InitializeComponent();
	}
}
