/*
 * Extends a task execution item with a ready-to-commit flag, a start date and the current task
 * status. Newtonsoft writes its properties in camel case, so ReadyToCommit becomes readyToCommit.
 */
using Pelrolia.Field.Core.Tasks.Views;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Pelrolia.Field.Core.Apis.Execution.Views;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class TaskExecutionDirtyItem : TaskExecutionItem
{
    public bool ReadyToCommit { get; set; }

    public DateTimeOffset StartDate { get; set; }

    public TaskItemStatusEnum CurrentTaskStatus { get; set; }
}
