/*
 * Holds an Lsd value and a DownholeLsd list that the constructor sets to an empty list, so a new
 * instance never starts with it null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Locations.Views;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class LsdProperties
{
    public string? Lsd { get; set; }

    public List<string> DownholeLsd { get; set; }

    public LsdProperties()
    {
        DownholeLsd = new List<string>();
    }
}
