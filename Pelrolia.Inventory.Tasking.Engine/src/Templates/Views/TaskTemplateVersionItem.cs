/*
 * Summarizes one template version: its number, its status as a plain string, who uploaded it and
 * when, and whether it is the latest.
 */
using System;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    public class TaskTemplateVersionItem
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public string Status { get; set; }
        public DateTimeOffset UploadedOn { get; set; }
        public string UploadedBy { get; set; }
        public bool IsLatest { get; set; }
    }
}
