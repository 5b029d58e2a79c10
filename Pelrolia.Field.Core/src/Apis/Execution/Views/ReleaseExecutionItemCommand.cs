/*
 * Names an item task to release and the time it was released.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Execution.Views;

public class ReleaseExecutionItemCommand
{
    public Guid ItemTaskId { get; set; }

    public DateTimeOffset ReleasedOn { get; set; }
}
