/*
 * Describes an attached file by category, description, file id, file name and content type, all
 * strings, under camelCase JSON names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.File
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class FileActionExecution
    {
        public string Category { get; set; }
        public string Description { get; set; }
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
    }
}
