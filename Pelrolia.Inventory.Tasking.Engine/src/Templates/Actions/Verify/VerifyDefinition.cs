/*
 * Shape of a Verify step's settings: it either names an anchor by AnchorId or describes an ad hoc
 * one by Name, Icon, DataType and Choices.
 */
using System;
using System.Collections.Generic;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class VerifyDefinition
    {
        /// <summary>
        /// With NullValueHandling.Ignore, each of these five properties is left out of written JSON
        /// when null, so an anchored definition carries no empty ad hoc keys.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? AnchorId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Icon { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AnchorTypeEnum? DataType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Choices { get; set; }
        /// <summary>
        /// The four flags are non-nullable and default to false when the JSON omits them.
        /// </summary>
        public bool AllowNotApplicable { get; set; }
        public bool AllowUnknown { get; set; }
        public bool RaiseFlagWhenChanged { get; set; }
        public bool RequireDateWhenChanged { get; set; }
    }
}
