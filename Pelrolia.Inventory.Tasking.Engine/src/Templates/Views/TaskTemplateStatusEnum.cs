namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    /// <summary>
    /// A New template may not have its identifiers assigned yet.
    /// </summary>
    public enum TaskTemplateStatusEnum
    {
        New = 1
    }
}
