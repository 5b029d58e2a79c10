namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    /// <summary>
    /// Written to JSON by name. Numbers start at one: zero is no action, which
    /// TaskTemplateStepValidator rejects.
    /// </summary>
    public enum ActionTypeEnum
    {
        AssignTag = 1,
        Check = 2,
        Comment = 3,
        End = 4,
        File = 5,
        Geolocate = 6,
        Info = 7,
        Inventory = 8,
        Photo = 9,
        Signature = 10,
        Verify = 11
    }
}
