/*
 * Empty class with only a public parameterless constructor and no state.
 */
namespace Pelrolia.Field.Core;

public class PlatformClass1
{
    public PlatformClass1() { }
}
