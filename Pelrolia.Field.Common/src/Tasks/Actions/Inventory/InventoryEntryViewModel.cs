/*
 * Holds one editable field of the inventory form. The constructor copies an
 * InventoryEntryInitialization into the entry. SelectedItem is the selection property that also
 * writes Value, so picking a choice changes the value that Save reads. IsValid recomputes
 * IsCompleted from Value and enforces it only for required entries.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using System.Collections.ObjectModel;

namespace Pelrolia.Field.Common.Tasks.Actions.Inventory;

public class InventoryEntryInitialization
{
    public string Name { get; set; }

    public string Value { get; set; }

    public List<string> Choices { get; set; }

    public AnchorTypeEnum DataType { get; set; }

    public Guid? Id { get; set; }

    public bool IsRequired { get; set; }

    public string? Parent { get; set; }

    public string Icon { get; set; }
}

public partial class InventoryEntryViewModel : ObservableObject
{
    public InventoryEntryViewModel(InventoryEntryInitialization initialization)
    {
        this.Id = initialization.Id;
        this.Parent = initialization.Parent;
        this.Name = initialization.Name;
        this.Value = initialization.Value;
        // Seeding SelectedItem shows the current value as selected; its setter writes the same
        // value back into Value.
        this.SelectedItem = this.Value;

        // With no choices, AvailableChoices stays null.
        if (initialization.Choices != null)
        {
            this.AvailableChoices = new(initialization.Choices);
        }

        this.Icon = initialization.Icon;
        this.DataType = initialization.DataType;
        this.IsRequired = initialization.IsRequired;
    }

    public string Name { get; set; }

    public Guid? Id { get; set; }

    public string? Parent { get; set; }

    public string Icon { get; set; }

    public string SelectedItem
    {
        set
        {
            // Value is set before SelectedItem, so its change notification fires first. Setting
            // Value directly does not update SelectedItem.
            this.Value = value;
            base.SetProperty(ref this.selectedItem, value, nameof(SelectedItem));
        }
        get => this.selectedItem;
    }

    private string selectedItem;

    [ObservableProperty] private ObservableCollection<string> availableChoices;

    [ObservableProperty] private AnchorTypeEnum dataType;

    [ObservableProperty] private string value;

    [ObservableProperty] private bool isRequired;

    [ObservableProperty] private string mobileIconName = default!;

    [ObservableProperty] private bool isCompleted;

    /// <summary>
    /// For example, an optional entry with an empty Value gets IsCompleted false but returns true,
    /// while a required entry holding "A" gets IsCompleted true and returns true.
    /// </summary>
    public bool IsValid()
    {
        IsCompleted = !string.IsNullOrEmpty(Value);

        if (!IsRequired)
        {
            return true;
        }

        return IsCompleted;
    }
}
