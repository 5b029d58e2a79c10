/*
 * Code-behind for the task execution content view; its constructor only loads the XAML-defined
 * layout through InitializeComponent.
 */
using CommunityToolkit.Maui;
using Pelrolia.Field.Common.Tasks.ExecutionSection;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using Microsoft.Maui.Controls;

namespace Pelrolia.Field.Common.Tasks.ExecutionItem;

public partial class TaskExecutionView : ContentView
{
    public TaskExecutionView()
    {
        InitializeComponent();
    }
}
