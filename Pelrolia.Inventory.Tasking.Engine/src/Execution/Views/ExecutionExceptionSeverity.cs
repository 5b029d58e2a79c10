namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    /// <summary>
    /// How serious a raised exception is; written to JSON by name.
    /// </summary>
    public enum ExecutionExceptionSeverity
    {
    }
}
