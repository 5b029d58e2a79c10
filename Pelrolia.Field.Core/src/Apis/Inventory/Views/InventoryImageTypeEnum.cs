/*
 * Image categories numbered from one, so the default value zero names no member.
 */
namespace Pelrolia.Field.Core.Apis.Inventory.Views
{
    public enum InventoryImageTypeEnum
    {
        Current = 1,
        Retrofit = 2,
        ITR = 3,
        Signboard = 4,
    }
}
