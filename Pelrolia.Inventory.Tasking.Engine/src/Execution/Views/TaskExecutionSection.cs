/*
 * Groups steps under a name, icon and description; the constructor starts Steps empty so a new
 * section can be walked without a null check.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TaskExecutionSection
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Description { get; set; }
        public List<TaskExecutionStep> Steps { get; set; }

        public TaskExecutionSection()
        {
            Steps = new List<TaskExecutionStep>();
        }
    }
}
