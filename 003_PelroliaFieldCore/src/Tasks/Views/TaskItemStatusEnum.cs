namespace Pelrolia.Field.Core.Tasks.Views
{
    /// <summary>
    /// Explicit numbers start at one and are not in workflow order; StartProgress is four.
    /// </summary>
    public enum TaskItemStatusEnum
    {
        Outstanding=1,
        Assigned=2,
        Completed=3,
        StartProgress=4,
        Suspended=5,
        CanNotComplete=6,
        Rejected=7
    }
}
