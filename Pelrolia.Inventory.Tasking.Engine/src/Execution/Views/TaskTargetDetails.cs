/*
 * Carries the same target fields as TaskExecutionTarget plus a list of anchor details, and has no
 * JSON naming attribute.
 */
using System;
using System.Collections.Generic;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    public class TaskTargetDetails
    {
        public Guid Id { get; set; }
        public TaskTargetEnum Type { get; set; }
        public string Identifier { get; set; }
        public List<string> Access { get; set; }
        public List<AnchorDetailItem> Anchors { get; set; }
    }
}
