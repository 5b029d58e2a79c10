/*
 * Common shape for map suggestions of inventory items, locations or tasks, with coordinates, a
 * numeric distance and its display text.
 */
namespace Pelrolia.Field.Core.Core.Views
{
    public interface ISuggestedMapItem
    {
        Guid Id { get; set; }
        double Distance { get; set; }
        string Name { get; set; }
        double Latitude { get; set; }
        double Longitude { get; set; }
        ItemTypeEnum ItemType { get; set; }
        string DisplayDistance { get; set; }
    }

    public enum ItemTypeEnum
    {
        InventoryItem=1,
        Location=2,
        Task=3
    }
}
