/*
 * Holds a latitude and a longitude as strings rather than numbers, under camelCase JSON property
 * names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Geolocate
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GeolocateActionExecution
    {
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
