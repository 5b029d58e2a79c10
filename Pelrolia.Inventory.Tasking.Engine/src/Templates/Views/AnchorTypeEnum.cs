namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    /// <summary>
    /// The kind of value an anchor, and a Verify step on it, holds.
    /// </summary>
    public enum AnchorTypeEnum
    {
        Bool = 1,
        Choice = 2,
        Currency = 3,
        Date = 4,
        Lookup = 5,
        Number = 6,
        Text = 7
    }
}
