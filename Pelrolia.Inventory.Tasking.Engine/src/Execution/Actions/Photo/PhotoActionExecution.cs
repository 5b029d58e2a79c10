/*
 * Describes a photo with the same fields the file payload uses (category, description, file id,
 * file name and content type), all strings with camelCase JSON names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Photo
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class PhotoActionExecution
    {
        public string Category { get; set; }
        public string Description { get; set; }
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
    }
}
