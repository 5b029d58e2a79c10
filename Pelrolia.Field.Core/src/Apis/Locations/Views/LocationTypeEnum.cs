/*
 * Two location kinds, implicitly numbered; Point is zero and the default.
 */
namespace Pelrolia.Field.Core.Apis.Locations.Views
{
    public enum LocationTypeEnum 
    {
        Point,
        LSD
    }
}
