/*
 * Marks requests with Reset and Window; the shown handlers never read them.
 */
namespace Pelrolia.Field.Core.Behaviors
{
    public interface IMobileCachingBehavior
    {
        bool Reset { get; set; }
        DateTimeOffset? Window { get; set; }
    }
}
