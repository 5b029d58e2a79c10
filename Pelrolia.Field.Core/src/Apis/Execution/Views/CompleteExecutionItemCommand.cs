/*
 * Wraps the task execution item being submitted as completed.
 */
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;

namespace Pelrolia.Field.Core.Apis.Execution.Views;

public class CompleteExecutionItemCommand
{
    public TaskExecutionItem? Item { get; set; }
}
