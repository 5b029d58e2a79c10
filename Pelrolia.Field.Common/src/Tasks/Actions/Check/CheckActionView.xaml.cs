/*
 * Code-behind for a XAML content view whose constructor only builds its compiled markup.
 */
namespace Pelrolia.Field.Common.Tasks.Actions.Check;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CheckActionView : ContentView
{
	public CheckActionView()
	{
		// Creates the XAML-declared controls, so named elements stay null until this runs.
		InitializeComponent();
	}
}
