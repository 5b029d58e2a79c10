/*
 * Holds a name and value pair that Newtonsoft writes with camel-case keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Field.Core.Apis.Locations.Views;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class LocationContentTagItem
{
    public string? Name { get; set; }

    public string? Value { get; set; }
}
