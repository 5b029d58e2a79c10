/*
 * Code-behind for one inventory entry's view.
 */
using Microsoft.Maui.Layouts;

namespace Pelrolia.Field.Common.Tasks.Actions.Inventory;

public partial class InventoryEntryView : ContentView
{
	public InventoryEntryView()
	{
		InitializeComponent();
	}
}
