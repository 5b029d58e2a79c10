namespace Pelrolia.Field.Common.Tasks.Actions.Inventory;

public partial class InventoryActionView : ContentView
{
    /// <summary>
    /// Lists the step's entries (its Data), each shown by an InventoryEntryView.
    /// </summary>
    public InventoryActionView()
    {
        InitializeComponent();
    }
}
