/*
 * Wraps one task execution step whose JSON payload holds an inventory record, turning it into a
 * flat list of editable entry view models and back again. Load reads ExecutionItem, adds the fixed
 * Identifier, Area and Division entries first and then one entry per anchor, and subscribes to
 * every entry so that its changes are re-raised through DataUpdated. Save rebuilds the payload by
 * matching entry names: the three fixed names return to their own fields, and every other entry
 * becomes an anchor. The step flags pass through unchanged, and IsValid refreshes the completion
 * state of all entries.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Field.Core.Execution.Actions;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Inventory;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Pelrolia.Field.Common.Tasks.Actions.Inventory;

public partial class InventoryActionViewModel : ObservableObject, IExecutionAction
{
    /// <summary>
    /// Flags are copied before Load, and IsValid runs last so each entry's IsCompleted is set
    /// before anything binds to it; its result is not kept.
    /// </summary>
    public InventoryActionViewModel(TaskExecutionStep step)
    {
        Action = step.ActionType;
        IsRequired = step.IsRequired;
        Order = step.Order;
        IsTouched = step.IsTouched;

        // Data must exist before Load. When ExecutionItem is null it stays empty, so IsValid
        // returns true and Save writes a payload with no values.
        Data = new();
        Load(step);

        IsValid();
    }

    public ActionTypeEnum Action { get; set; }

    public bool IsRequired { get; set; }

    public int Order { get; set; }

    public bool IsTouched { get; set; }

    private void Load(TaskExecutionStep item)
    {
        if (item.ExecutionItem == null)
        {
            return;
        }

        // Newtonsoft maps the stored JObject onto the payload type; this is the same shape that
        // Save writes with JObject.FromObject.
        var content = item.ExecutionItem.ToObject<InitiatedInventoryActionExecution>();

        Data.Add(new InventoryEntryViewModel(new InventoryEntryInitialization
        {
            Name = "Identifier",
            Value = content.Identifier,
            IsRequired = true,
            DataType = AnchorTypeEnum.Text,
            Icon = "f2c1"
        }));
        Data.Add(new InventoryEntryViewModel(new InventoryEntryInitialization
        {
            Name = "Area",
            Value = content.Area,
            IsRequired = true,
            DataType = AnchorTypeEnum.Choice,
            Choices = content.Areas,
            Icon = "f085"
        }));
        Data.Add(new InventoryEntryViewModel(new InventoryEntryInitialization
        {
            Name = "Division",
            Value = content.Division,
            IsRequired = true,
            DataType = AnchorTypeEnum.Choice,
            Choices = content.Divisions,
            Icon = "f009"
        }));

        // Anchor entries carry an Id and a Parent, which the three fixed entries leave null.
        foreach (var anchor in content.Anchors)
        {
            Data.Add(new InventoryEntryViewModel(new InventoryEntryInitialization()
            {
                Id = anchor.Id,
                Name = anchor.Name,
                Value = anchor.Value,
                IsRequired = anchor.Required,
                DataType = anchor.AnchorType,
                Choices = anchor.Choices,
                Icon = anchor.Icon,
                Parent = anchor.Parent
            }));
        }

        // Subscription happens once, after all entries are added, so only the entries present when
        // Load ends report through DataUpdated.
        foreach (var row in Data)
        {
            row.PropertyChanged += DataOnPropertyChanged;
        }
    }

    public event PropertyChangedEventHandler DataUpdated;

    /// <summary>
    /// The sender passed on is the changed entry, not this view model.
    /// </summary>
    private void DataOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        DataUpdated?.Invoke(sender, e);
    }

    [ObservableProperty] private ObservableCollection<InventoryEntryViewModel> data;



    public TaskExecutionStep Save()
    {
        var result = new TaskExecutionStep
        {
            ActionType = Action,
            IsRequired = IsRequired,
            Order = Order,
            IsTouched = IsTouched
        };

        var content = new InitiatedInventoryActionExecution();

        // Entries are told apart only by Name, so an anchor named Identifier, Area or Division
        // would be saved into that fixed field rather than into Anchors.
        foreach (var d in Data)
        {
            if (d.Name == "Identifier")
            {
                content.Identifier = d.Value;
            } else if (d.Name == "Area")
            {
                content.Area = d.Value;
                // The choice lists are saved as well as the values, so a reload offers the same
                // options.
                content.Areas = d.AvailableChoices.ToList();
            }
            else if (d.Name == "Division")
            {
                content.Division = d.Value;
                content.Divisions = d.AvailableChoices.ToList();
            }
            else
            {
                // Otherwise, add it to anchors.
                content.Anchors.Add(new InitializedInventoryAnchorItem
                {
                    AnchorType = d.DataType,
                    Id = d.Id!.Value,
                    Choices = d.AvailableChoices.ToList(),
                    Name = d.Name,
                    Value = d.Value,
                    Required = d.IsRequired,
                    Parent = d.Parent,
                    Icon = d.Icon
                });
            }
        }

        // This is stored as a JObject, which Load reads back.
        result.ExecutionItem = JObject.FromObject(content);

        return result;
    }

    public bool CheckCondition(JObject condition)
    {
        return false;
    }

    /// <summary>
    /// Returns true only when no entry reports itself invalid.
    /// </summary>
    public bool IsValid()
    {
        // Count checks every entry, so IsCompleted is refreshed also on the entries after an
        // invalid one.
        return Data.Count(x => !x.IsValid()) == 0;
    }
}
