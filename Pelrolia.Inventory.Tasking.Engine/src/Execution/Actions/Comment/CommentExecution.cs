/*
 * Pairs a statement with a free-text comment as a JSON payload with camelCase property names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Comment
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CommentExecution
    {
        public string Statement { get; set; }
        public string Comment { get; set; }
    }
}
