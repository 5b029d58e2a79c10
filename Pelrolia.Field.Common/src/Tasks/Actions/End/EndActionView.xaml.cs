/*
 * Code-behind that loads the XAML layout for the end action's view.
 */
namespace Pelrolia.Field.Common.Tasks.Actions.End;

public partial class EndActionView : ContentView
{
	public EndActionView()
	{
		InitializeComponent();
	}
}
