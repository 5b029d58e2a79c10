/*
 * Sets out what an execution action exposes: its action type, whether it is required, its order,
 * and whether it has been touched. Each action also checks a JObject condition, reports whether it
 * is valid, and saves itself as a TaskExecutionStep.
 */
using CommunityToolkit.Maui.Core;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using SkiaSharp;

namespace Pelrolia.Field.Common.Tasks.Actions
{
    public interface IExecutionAction
    {
        ActionTypeEnum Action { get; set; }
        bool IsRequired { get; set; }
        int Order { get; set; }
        bool IsTouched { get; set; }

        TaskExecutionStep Save();
        bool CheckCondition(Newtonsoft.Json.Linq.JObject condition);
        bool IsValid();
    }
}
