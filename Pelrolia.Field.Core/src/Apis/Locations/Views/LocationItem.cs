/*
 * Describes a location with its type, content and access groups. Spatial data and properties stay
 * raw JSON tokens, so no fixed shape is imposed when they are read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Locations.Views;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class LocationItem
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// The JSON key is name but the property is Identifier, so the C# name and the JSON name differ
    /// here.
    /// </summary>
    [JsonProperty("name")]
    public string? Identifier { get; set; }

    /// <summary>
    /// The enum is written and read as its member name, not its number.
    /// </summary>
    [JsonProperty("locationType")]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public LocationTypeEnum LocationType { get; set; }

    [JsonProperty("spatialData")]
    public JToken? SpatialData { get; set; }

    [JsonProperty("properties")]
    public JToken? Properties { get; set; }

    [JsonProperty("content")]
    public List<LocationContentItem>? Content { get; set; }

    [JsonProperty("accessGroups")]
    public List<string>? AccessGroups { get; set; }
}
