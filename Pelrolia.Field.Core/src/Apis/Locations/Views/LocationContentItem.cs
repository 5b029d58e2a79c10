using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Field.Core.Apis.Locations.Views;

/// <summary>
/// A piece of content attached to a location; the app reads none of its fields.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class LocationContentItem
{
}
