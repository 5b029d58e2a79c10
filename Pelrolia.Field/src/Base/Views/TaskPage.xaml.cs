/*
 * Shows one task's details through the injected view model. It loads the task for TaskId each time
 * the page appears, and scrolls TaskContent to any element carried by a ScrollToMessage.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using Pelrolia.Field.Base.ViewModels;
using Pelrolia.Field.Common.Messaging;
using Microsoft.Maui.Graphics;

namespace Pelrolia.Field.Base.Views;

public partial class TaskPage
{
    private readonly TaskDetailsPageViewModel viewModel;
    
    /// <summary>
    /// Must be set before the page appears, because OnAppearing passes it to the view model.
    /// </summary>
    public Guid TaskId { get; set; }
    
    public TaskPage(TaskDetailsPageViewModel viewModel)
    {
        this.viewModel = viewModel;

        this.BindingContext = this.viewModel;
        
        InitializeComponent();

        WeakReferenceMessenger.Default.Register<ScrollToMessage>(this,  (r, message) =>
        {
            var targetVisualElement = message.Target as VisualElement;
            // Messages whose target is not a VisualElement are ignored.
            if (targetVisualElement != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(200);
                    await TaskContent.ScrollToAsync(targetVisualElement, ScrollToPosition.Center, true);
                });
            }
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // This runs on every appearance, so returning to the page reloads the task.
        await this.viewModel.InitializeAsync(TaskId);
    }
}
