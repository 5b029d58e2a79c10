/*
 * Wraps an item of type T with an id, a name, coordinates, a numeric and a display distance, and
 * an item type, so items of different types can share the ISuggestedMapItem interface.
 */
namespace Pelrolia.Field.Core.Core.Views
{
    public class SuggestedMapItem<T> : ISuggestedMapItem
    {
        public Guid Id { get; set; }
        public double Distance { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string DisplayDistance { get; set; }
        public ItemTypeEnum ItemType { get; set; }
        public T Item { get; set; }
    }
}
