/*
 * Code-behind for a MAUI content view that builds its XAML-defined layout on construction.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Pelrolia.Field.Common.Tasks.ExecutionSection;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ConditionalSectionView : ContentView
{
	public ConditionalSectionView()
	{
		InitializeComponent();
	}
}
