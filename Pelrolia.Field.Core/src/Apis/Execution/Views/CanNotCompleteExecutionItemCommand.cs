/*
 * Names an item task that could not be completed, with reason and time.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Execution.Views;

public class CanNotCompleteExecutionItemCommand
{
    public Guid ItemTaskId { get; set; }

    public string? Reason { get; set; }

    public DateTimeOffset ExecutedOn { get; set; }
}
