/*
 * Backs a yes/no check step while a task runs. The constructor copies the step's metadata and
 * reads its JSON execution item. The two commands record an answer, and IsValid then recomputes
 * the answer and visibility flags. Save builds a new step with the same metadata and writes the
 * question, labels and answer back to JSON. CheckCondition tests a condition's expected answer
 * against the yes/no flags.
 */
namespace Pelrolia.Field.Common.Tasks.Actions.Check;

using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Check;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Check;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;

public partial class CheckActionViewModel : ObservableObject, IExecutionAction
{
    /// <summary>
    /// Null until the user answers or a saved answer is loaded. Once it has a value, IsYesValue and
    /// IsNoValue hold it and its opposite.
    /// </summary>
    [ObservableProperty]
    private bool? answer;

    [ObservableProperty]
    private bool? isYesValue;

    [ObservableProperty]
    private bool? isNoValue;

    [ObservableProperty]
    private bool hasAnswer;

    [ObservableProperty]
    private string yesText;

    [ObservableProperty]
    private string noText;

    [ObservableProperty]
    private string question;

    [ObservableProperty]
    private bool showNotRequired;

    [ObservableProperty]
    private bool showRequired;

    [ObservableProperty]
    private bool showCompleted;

    public CheckActionViewModel(TaskExecutionStep step)
    {
        SetAnswerToYesCommand = new RelayCommand(() => SetAnswer(answer: true));
        SetAnswerToNoCommand = new RelayCommand(() => SetAnswer(answer: false));

        Action = step.ActionType;
        IsRequired = step.IsRequired;
        Order = step.Order;
        IsTouched = step.IsTouched;

        Load(item: step);
        // Sets the visibility flags to match a loaded answer before anything binds to them; the
        // returned validity is ignored here.
        IsValid();
    }

    public ICommand SetAnswerToYesCommand { get; }
    public ICommand SetAnswerToNoCommand { get; }

    public ActionTypeEnum Action { get; set; }
    public bool IsRequired { get; set; }
    public int Order { get; set; }
    public bool IsTouched { get; set; }

    /// <summary>
    /// A required, unanswered step sets ShowRequired true and ShowNotRequired false and returns
    /// false; an optional, unanswered step returns true.
    /// </summary>
    public bool IsValid()
    {
        HasAnswer = Answer.HasValue;

        if (HasAnswer)
        {
            ShowCompleted = true;
            ShowNotRequired = false;
            ShowRequired = false;
        }
        else
        {
            ShowRequired = IsRequired;
            ShowNotRequired = !IsRequired;
        }

        return (!IsRequired || HasAnswer);
    }

    void SetAnswer(bool answer)
    {
        Answer = answer;
        if (Answer.HasValue)
        {
            IsYesValue = Answer.Value;
            IsNoValue = !Answer.Value;
        }
        IsValid();
    }

    public bool CheckCondition(JObject condition)
    {
        // A condition with a null Answer matches neither branch and yields false, as does any
        // condition evaluated before an answer exists, since both flags are still null.
        var c = condition.ToObject<CheckConditionDefinition>()!;

        if (c.Answer == true && IsYesValue == true)
        {
            return true;
        }

        if (c.Answer == false && IsNoValue == true)
        {
            return true;
        }

        return false;
    }

    void Load(TaskExecutionStep item)
    {
        // With no execution item, Question, YesText and NoText stay null, and the YES/NO defaults
        // below are not applied.
        if (item.ExecutionItem is null)
        {
            return;
        }

        var parameters = item.ExecutionItem.ToObject<CheckActionExecution>();
        Question = parameters?.Question;
        YesText = parameters?.YesText ?? "YES";
        NoText = parameters?.NoText ?? "NO";
        Answer = parameters?.Answer;

        if (Answer.HasValue)
        {
            IsYesValue = Answer.Value;
            IsNoValue = !Answer.Value;
        }
    }

    public TaskExecutionStep Save()
    {
        var result = new TaskExecutionStep
        {
            ActionType = Action,
            IsRequired = IsRequired,
            Order = Order,
            IsTouched = IsTouched
        };

        var parameters = new CheckActionExecution
        {
            Question = Question,
            YesText = YesText,
            NoText = NoText,
            Answer = Answer
        };
        // The labels are saved as currently held, so YES/NO defaults filled in by Load become part
        // of the saved item.
        result.ExecutionItem = JObject.FromObject(parameters);

        return result;
    }
}
