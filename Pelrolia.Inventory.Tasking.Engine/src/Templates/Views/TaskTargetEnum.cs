namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    /// <summary>
    /// What a task is carried out on: an inventory item or a location.
    /// </summary>
    public enum TaskTargetEnum
    {
        Inventory = 1,
        Location = 2
    }
}
