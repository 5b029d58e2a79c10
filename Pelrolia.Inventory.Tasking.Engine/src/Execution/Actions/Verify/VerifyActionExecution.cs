/*
 * Holds the state of one verified value: the anchor it refers to, its display name, icon, data
 * type and choices, the options allowed, the current and updated values, and the outcome flags and
 * change dates. Property names serialize in camelCase.
 */
using System;
using System.Collections.Generic;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class VerifyActionExecution
    {
        /// <summary>
        /// The five properties marked NullValueHandling.Ignore are left out of the JSON when null,
        /// while every other property is always written, null or not.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? AnchorId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Icon { get; set; }
        /// <summary>
        /// With no StringEnumConverter, this enum is written as its numeric value, unlike the
        /// step's ActionType.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AnchorTypeEnum? DataType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Choices { get; set; }
        public bool AllowNotApplicable { get; set; }
        public bool AllowUnknown { get; set; }
        public bool RaiseFlagWhenChanged { get; set; }
        public bool RequireDateWhenChanged { get; set; }
        public string CurrentValue { get; set; }
        public string UpdatedValue { get; set; }
        /// <summary>
        /// Nullable, so the JSON can carry null as a third state beside true and false.
        /// </summary>
        public bool? IsVerified { get; set; }
        public bool IsUnknown { get; set; }
        public bool NotApplicable { get; set; }
        public DateTime? DateChanged { get; set; }
        public string ApproximatedDateChanged { get; set; }
    }
}
