/*
 * Code-behind for a content view that only loads its XAML layout.
 */
namespace Pelrolia.Field.Common.Area;

public partial class AreaList : ContentView
{
    public AreaList()
    {
        InitializeComponent();
    }
}
