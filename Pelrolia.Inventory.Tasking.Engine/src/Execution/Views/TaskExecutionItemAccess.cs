/*
 * Pairs an identifier with a list of access group names.
 */
using System.Collections.Generic;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    public class TaskExecutionItemAccess
    {
        public string Identifier { get; set; }
        public List<string> AccessGroups { get; set; }
    }
}
