namespace Pelrolia.Field.Core.Tasks.Views
{
    /// <summary>
    /// Explicit numbers start at one and are not in workflow order; StartProgress is four. Some
    /// statuses have a second name: Complete and Success are Completed, InProgress is
    /// StartProgress, Held is Suspended, Submitted and Cancelled are CanNotComplete. The statuses
    /// with no server equivalent follow after Rejected.
    /// </summary>
    public enum TaskItemStatusEnum
    {
        Outstanding=1,
        Assigned=2,
        Completed=3,
        Complete=3,
        Success=3,
        StartProgress=4,
        InProgress=4,
        Suspended=5,
        Held=5,
        CanNotComplete=6,
        Submitted=6,
        Cancelled=6,
        Rejected=7,
        ReadyToReIssue=8,
        Syncing=9,
        SyncError=10,
        SubmissionError=11
    }
}
