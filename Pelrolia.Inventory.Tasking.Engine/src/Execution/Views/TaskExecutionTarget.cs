/*
 * Identifies a task's target by Guid, a TaskTargetEnum type, a string identifier and a list of
 * access entries, with camelCase JSON names.
 */
using System;
using System.Collections.Generic;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TaskExecutionTarget
    {
        public Guid Id { get; set; }
        public TaskTargetEnum Type { get; set; }
        public string Identifier { get; set; }
        public List<string> Access { get; set; }
    }
}
