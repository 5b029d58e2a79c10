/*
 * One step of an execution: its order, action type, action payload, status flags, the exceptions
 * it can raise, and the conditional sections and steps nested under it. Those nested sections and
 * steps are what make the execution tree recursive.
 */
using System.Collections.Generic;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TaskExecutionStep
    {
        public int Order { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ActionTypeEnum ActionType { get; set; }
        /// <summary>
        /// Untyped JSON, so this class fixes no payload shape for any action type.
        /// </summary>
        public JObject ExecutionItem { get; set; }
        public bool IsRequired { get; set; }
        public bool IsTouched { get; set; }
        public bool IsMergeable { get; set; }
        public List<TaskExecutionException> Exceptions { get; set; }
        public List<TaskExecutionConditionalSection> ConditionalSections { get; set; }
        public List<TaskExecutionConditionalStep> ConditionalSteps { get; set; }

        /// <summary>
        /// All three lists start empty so the helper walks can iterate them on a new step.
        /// </summary>
        public TaskExecutionStep()
        {
            Exceptions = new List<TaskExecutionException>();
            ConditionalSections = new List<TaskExecutionConditionalSection>();
            ConditionalSteps = new List<TaskExecutionConditionalStep>();
        }
    }
}
