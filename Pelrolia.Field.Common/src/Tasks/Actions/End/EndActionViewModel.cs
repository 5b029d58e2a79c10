/*
 * Represents the end step of a task run. It copies the step's type, required flag and order, and
 * always sets the step as touched. It matches no condition and is always valid. Save writes those
 * four values back with no execution item.
 */
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Field.Common.Tasks.Actions.End;

public class EndActionViewModel : IExecutionAction
{
    public EndActionViewModel(TaskExecutionStep step)
    {
        Action = step.ActionType;
        IsRequired = step.IsRequired;
        Order = step.Order;
        // This is set on creation, so the incoming step's own touched value is ignored.
        IsTouched = true;
    }

    
    public ActionTypeEnum Action { get; set; }
    public bool IsRequired { get; set; }
    public int Order { get; set; }
    public bool IsTouched { get; set; }

    public TaskExecutionStep Save()
    {
        return new()
        {
            ActionType = Action,
            IsRequired = IsRequired,
            Order = Order,
            IsTouched = IsTouched,
        };
    }

    public bool CheckCondition(JObject condition)
    {
        return false;
    }

    public bool IsValid()
    {
        return true;
    }
}
