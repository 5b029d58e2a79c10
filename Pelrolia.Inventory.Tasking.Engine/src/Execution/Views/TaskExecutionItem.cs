/*
 * The root of an execution record: task and template identity, status and reason, target,
 * completion and update times, company, upload and ad hoc flags, and the list of sections that
 * holds all steps. Property names serialize in camelCase.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TaskExecutionItem
    {
        public Guid Id { get; set; }
        public Guid TaskId { get; set; }
        public string TaskIdentifier { get; set; }
        public Guid TaskTemplateId { get; set; }
        public string TaskStatus { get; set; }
        public string TaskReason { get; set; }
        public string TaskTemplateName { get; set; }
        public TaskExecutionTarget TaskTarget { get; set; }
        public DateTimeOffset? DateCompleted { get; set; }
        public DateTimeOffset? DateUpdated { get; set; }
        public string CompletedBy { get; set; }
        public Guid CompanyId { get; set; }
        public bool IsUploadComplete { get; set; }
        public bool IsTechnicianAdhoc { get; set; }
        public List<TaskExecutionSection> Sections { get; set; }

        /// <summary>
        /// Starts Sections as an empty list, so the helper walks over a new item return empty lists
        /// instead of failing.
        /// </summary>
        public TaskExecutionItem()
        {
            Sections = new List<TaskExecutionSection>();
        }
    }
}
