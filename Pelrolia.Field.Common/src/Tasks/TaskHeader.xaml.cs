/*
 * Code-behind for a content view whose layout comes from XAML.
 */
namespace Pelrolia.Field.Common.Tasks;

public partial class TaskHeader : ContentView
{
	public TaskHeader()
	{
		// Builds the XAML-declared children; without it the view stays empty.
		InitializeComponent();
	}
}
