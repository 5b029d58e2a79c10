/*
 * Holds the state of one verify step during task execution. Load unpacks the step's JSON
 * ExecutionItem into observable properties, the UI edits them, and Save writes them back into a
 * new step. The SelectedItem, UpdatedValue, DateValue, IsUnknown and NotApplicable setters cascade
 * into each other so that an entered value and the unknown or not-applicable flags exclude one
 * another. Each of those setters also recomputes IsVerified and ShowChangeDate. IsValid turns that
 * state into completion and badge flags, and CheckCondition tests the entered value against a
 * condition JSON.
 */
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace Pelrolia.Field.Common.Tasks.Actions.Verify;

public partial class VerifyActionViewModel : ObservableObject, IExecutionAction
{
    /// <summary>
    /// These names must match the regex alternatives in Load and are written into Save's "N unit
    /// ago" text; a unit not in this list leaves SelectedTimeUnit null after Load.
    /// </summary>
    public List<string> TimeUnitOptions { get; } = new List<string> { "days", "months", "years" };

    [ObservableProperty]
    string displayName;

    [ObservableProperty]
    string icon;

    [ObservableProperty]
    AnchorTypeEnum dataType;

    [ObservableProperty]
    string currentValue;

    [ObservableProperty]
    ObservableCollection<string> availableChoices;

    [ObservableProperty]
    bool isVerified;

    [ObservableProperty]
    bool isNotMissing;

    [ObservableProperty]
    bool allowUnknown;

    [ObservableProperty]
    bool showChangeDate;

    [ObservableProperty]
    bool requireDateWhenChanged;

    [ObservableProperty]
    DateTime? dateChanged;

    [ObservableProperty]
    string approximationEntry;

    [ObservableProperty]
    string selectedTimeUnit;

    [ObservableProperty]
    bool allowNotApplicable;

    [ObservableProperty]
    private bool isCompleted;

    [ObservableProperty]
    private bool showNotRequired;

    [ObservableProperty]
    private bool showRequired;

    [ObservableProperty]
    private bool showCompleted;

    /// <summary>
    /// These fields have hand-written properties because their setters cascade into other
    /// properties.
    /// </summary>
    private string selectedItem;
    private string updatedValue;
    private bool isUnknown;
    private bool notApplicable;

    public VerifyActionViewModel(
        TaskExecutionStep step)
    {
        Action = step.ActionType;
        IsRequired = step.IsRequired;
        Order = step.Order;
        Choices = new List<string>();
        IsTouched = step.IsTouched;
        // Load runs before IsValid so the badge flags reflect the restored values; IsValid is
        // called only for its side effects here.
        Load(step);
        IsValid();
    }

    public ActionTypeEnum Action { get; set; }
    public bool IsRequired { get; set; }
    public bool RaiseFlagWhenChanged { get; set; }
    public int Order { get; set; }
    public bool IsTouched { get; set; }
    public Guid? AnchorId { get; set; }
    public List<string> Choices { get; set; }

    public string SelectedItem
    {
        get => selectedItem;
        set
        {
            // The flags are cleared only when a choice is made, so the null assignment from the
            // IsUnknown or NotApplicable setters cannot undo the flag being set.
            if (value != null)
            {
                IsUnknown = false;
                NotApplicable = false;
            }

            UpdatedValue = value;
            SetProperty(ref selectedItem, value);
        }
    }

    public string UpdatedValue
    {
        get => updatedValue;
        set
        {
            // Uses an exact, case-sensitive comparison: with CurrentValue "Red", entering "red"
            // leaves IsVerified false.
            IsVerified = !string.IsNullOrEmpty(CurrentValue) && CurrentValue == value;

            // Cleared only for a value given, as in SelectedItem.
            if (!string.IsNullOrEmpty(value))
            {
                IsUnknown = false;
                NotApplicable = false;
            }

            // The change-date prompt appears only when a date is required, the value differs from
            // a non-empty current value, and so a real change is recorded.
            ShowChangeDate = RequireDateWhenChanged && !IsVerified && IsNotMissing;
            SetProperty(ref updatedValue, value);
        }
    }

    public bool IsUnknown
    {
        get => isUnknown;
        set
        {
            if (value)
            {
                // The null assignments do not clear the flags again, because those setters clear
                // flags only for non-empty values.
                UpdatedValue = null;
                SelectedItem = null;
                NotApplicable = false;
            }

            SetProperty(ref isUnknown, value);
        }
    }

    public bool NotApplicable
    {
        get => notApplicable;
        set
        {
            if (value)
            {
                UpdatedValue = null;
                SelectedItem = null;
                IsUnknown = false;
            }

            SetProperty(ref notApplicable, value);
        }
    }

    public string DateValue
    {
        get => _dateValue;
        set
        {
            // Routing the date through UpdatedValue gives dates the same verification and
            // flag-clearing logic as text and choices.
            UpdatedValue = value;
            SetProperty(ref _dateValue, value);
        }
    }

    private string _dateValue;

    public bool IsValid()
    {
        // An optional step with nothing entered is still completed, but it shows the not-required
        // badge rather than the completed one.
        var isCompleted = !string.IsNullOrEmpty(UpdatedValue) || IsUnknown || NotApplicable;
        IsCompleted = !IsRequired || isCompleted;

        if (isCompleted)
        {
            ShowCompleted = true;
            ShowNotRequired = false;
            ShowRequired = false;
        }
        else
        {
            ShowCompleted = false;
            ShowRequired = IsRequired;
            ShowNotRequired = !IsRequired;
        }

        return IsCompleted;
    }

    public bool CheckCondition(JObject condition)
    {
        var conditionDefinition = condition.ToObject<VerifyConditionDefinition>();

        // Only "=" and "!=" are recognised, and any other operator yields false. When UpdatedValue
        // is null, "=" fails and "!=" succeeds.
        if (conditionDefinition.Operator == "=" && conditionDefinition.Value.Equals(UpdatedValue, StringComparison.CurrentCultureIgnoreCase))
        {
            return true;
        }
        if (conditionDefinition.Operator == "!=" && !conditionDefinition.Value.Equals(UpdatedValue, StringComparison.CurrentCultureIgnoreCase))
        {
            return true;
        }

        return false;
    }

    private void Load(
        TaskExecutionStep item)
    {
        // Without an execution item, every property keeps its default and Choices stays empty.
        if (item.ExecutionItem is null)
        {
            return;
        }

        var verifyActionExecution = item.ExecutionItem.ToObject<VerifyActionExecution>();
        DisplayName = verifyActionExecution.Name;
        Choices = verifyActionExecution.Choices ?? Choices;
        DataType = verifyActionExecution.DataType.Value;
        AnchorId = verifyActionExecution.AnchorId;
        AllowNotApplicable = verifyActionExecution.AllowNotApplicable;
        AllowUnknown = verifyActionExecution.AllowUnknown;
        IsVerified = verifyActionExecution.IsVerified ?? !string.IsNullOrEmpty(verifyActionExecution.CurrentValue);
        // Set before the UpdatedValue setters below, which verify against it.
        CurrentValue = verifyActionExecution.CurrentValue;
        IsUnknown = verifyActionExecution.IsUnknown;
        RaiseFlagWhenChanged = verifyActionExecution.RaiseFlagWhenChanged;
        RequireDateWhenChanged = verifyActionExecution.RequireDateWhenChanged;
        DateChanged = verifyActionExecution.DateChanged;
        // NotApplicable is set before UpdatedValue, so a stored non-empty value clears both the
        // unknown and not-applicable flags restored just above.
        NotApplicable = verifyActionExecution.NotApplicable;
        UpdatedValue = verifyActionExecution.UpdatedValue;
        // Assigning DateValue passes the same value through UpdatedValue again and keeps the date
        // field in sync with it.
        DateValue = UpdatedValue;
        IsNotMissing = !string.IsNullOrEmpty(verifyActionExecution.CurrentValue);
        // Recomputed here because the UpdatedValue setters above ran before IsNotMissing was
        // assigned.
        ShowChangeDate = RequireDateWhenChanged && !IsVerified && IsNotMissing;
        AvailableChoices = new ObservableCollection<string>(Choices);

        if (DataType == AnchorTypeEnum.Lookup && !string.IsNullOrEmpty(UpdatedValue))
        {
            // If the stored value is not among Choices, FirstOrDefault gives null, and the
            // SelectedItem setter then clears UpdatedValue; for example, "Blue" with choices
            // ["Red"] ends with no value.
            SelectedItem = Choices.FirstOrDefault(x => x == UpdatedValue);
        }

        if (!string.IsNullOrEmpty(verifyActionExecution.ApproximatedDateChanged))
        {
            // Extract the number and time unit using regex
            var regex = @"(\d+)\s+(months|days|years)";
            // The match is unanchored, so "3 months ago" gives "3" and "months". An unlisted unit
            // such as "weeks" does not match and leaves both fields unset.
            var match = Regex.Match(verifyActionExecution.ApproximatedDateChanged, regex);

            if (match.Success)
            {
                string number = match.Groups[1].Value;
                string timeUnit = match.Groups[2].Value;

                ApproximationEntry = number;
                SelectedTimeUnit = TimeUnitOptions.FirstOrDefault(x => x == timeUnit);
            }
        }
    }

    public TaskExecutionStep Save()
    {
        // A fresh step is built, so only the fields copied here survive a round trip through Load
        // and Save.
        var stepsItem = new TaskExecutionStep
        {
            ActionType = Action,
            IsRequired = IsRequired,
            Order = Order,
            IsTouched = IsTouched,
        };

        var verifyActionExecution = new VerifyActionExecution
        {
            AnchorId = AnchorId,
            CurrentValue = CurrentValue,
            UpdatedValue = UpdatedValue,
            IsUnknown = IsUnknown,
            IsVerified = IsVerified,
            NotApplicable = NotApplicable,
            Name = DisplayName,
            Icon = Icon,
            DataType = DataType,
            Choices = Choices,
            AllowNotApplicable = AllowNotApplicable,
            AllowUnknown = AllowUnknown,
            RaiseFlagWhenChanged = RaiseFlagWhenChanged,
            RequireDateWhenChanged = RequireDateWhenChanged,
            DateChanged = DateChanged,
        };

        // Both parts are needed: "3" and "months" produce "3 months ago", which Load's regex reads
        // back.
        if (!string.IsNullOrEmpty(ApproximationEntry) && !string.IsNullOrEmpty(SelectedTimeUnit))
        {
            verifyActionExecution.ApproximatedDateChanged = $"{ApproximationEntry} {SelectedTimeUnit} ago";
        }

        // This serialisation mirrors the ToObject call in Load.
        stepsItem.ExecutionItem = JObject.FromObject(verifyActionExecution);
        return stepsItem;
    }
}
