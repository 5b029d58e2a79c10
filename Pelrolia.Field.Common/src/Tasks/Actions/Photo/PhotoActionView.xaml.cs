/*
 * XAML-compiled view whose code-behind only loads its markup.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Pelrolia.Field.Common.Tasks.Actions.Photo;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PhotoActionView
{
    /// <summary>
    /// InitializeComponent builds the controls declared in the paired XAML.
    /// </summary>
    public PhotoActionView() => InitializeComponent();
}
