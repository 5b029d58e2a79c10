/*
 * Holds one read-only target object, set at construction, for scrolling.
 */
namespace Pelrolia.Field.Common.Messaging;

public class ScrollToMessage(object target)
{
    public object Target { get; } = target;
}
