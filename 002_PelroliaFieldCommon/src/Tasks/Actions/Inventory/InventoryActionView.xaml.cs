namespace Pelrolia.Field.Common.Tasks.Actions.Inventory;

public partial class InventoryActionView : ContentView
{
    /// <summary>
    /// Placeholder view that only shows a fixed label and binds nothing.
    /// </summary>
    public InventoryActionView()
    {
        InitializeComponent();
    }
}
