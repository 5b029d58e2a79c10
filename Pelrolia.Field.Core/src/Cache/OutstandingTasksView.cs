/*
 * Holds whether outstanding tasks exist and a count of execution items.
 */
namespace Pelrolia.Field.Core.Cache
{
    public class OutstandingTasksView
    {
        public bool HasOutstandingTasks { get; set; }
        public int ExecutionItems { get; set; }
    }
}
