/*
 * CommunityToolkit messenger message carrying a changed TaskMapItem as its Value, so recipients
 * can register for task updates by this type.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;


namespace Pelrolia.Field.Core.Tasks.FieldTasks;

public class TaskUpdatedMessage : ValueChangedMessage<TaskMapItem>
{
    public TaskUpdatedMessage(TaskMapItem model) : base(model)
    {
    }
}
