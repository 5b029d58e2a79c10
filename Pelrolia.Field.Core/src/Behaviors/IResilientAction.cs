namespace Pelrolia.Field.Core.Behaviors
{
    /// <summary>
    /// Marks a request that ResilientBehavior retries when the network or the server fails.
    /// </summary>
    public interface IResilientAction
    {
    }
}
