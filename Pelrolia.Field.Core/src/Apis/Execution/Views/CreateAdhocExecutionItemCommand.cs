/*
 * Wraps a new ad hoc task execution item with the time it started.
 */
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using System;

namespace Pelrolia.Field.Core.Apis.Execution.Views;

public class CreateAdhocExecutionItemCommand
{
    public TaskExecutionItem? Item { get; set; }

    public DateTimeOffset StartedOn { get; set; }
}
