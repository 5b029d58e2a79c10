/*
 * Drives the page for one field task. InitializeAsync loads the task through the mediator and sets
 * the page flags from its status. It then either loads the execution record (in progress or
 * finished) or asks the user to start the task. The execution record comes from the server, and a
 * locally cached copy replaces it when one exists. Start, release, can-not-complete and complete
 * each follow the same sequence: a confirmation popup, a status change on the shared Model, a
 * local save, a background API command, a task-cache update and messenger notifications. Model and
 * the execution item are shared state, so InitializeAsync must run before any command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Common.Confirmation;
using Pelrolia.Field.Common.Helpers;
using Pelrolia.Field.Common.Messaging;
using Pelrolia.Field.Common.Tasks;
using Pelrolia.Field.Common.Tasks.ExecutionItem;
using Pelrolia.Field.Common.Tasks.ExecutionStep;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Core.Tasks.Views;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using Microsoft.Extensions.Logging;
using Task = System.Threading.Tasks.Task;

namespace Pelrolia.Field.Base.ViewModels;

public partial class TaskDetailsPageViewModel : ObservableObject
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Typed to the step view model because the same logger is passed on to each
    /// TaskExecutionViewModel this page creates.
    /// </summary>
    private readonly ILogger<TaskExecutionStepViewModel> _logger;
    private readonly IPopupService _popupService;
    private readonly NavigationService _navigationService;

    /// <summary>
    /// The ObservableProperty fields produce public properties that raise change notification, and
    /// the page binds to these.
    /// </summary>
    [ObservableProperty] private TaskViewModel taskViewModel;
    [ObservableProperty] private string description;
    [ObservableProperty] private string canNotCompleteReason;

    /// <summary>
    /// The status flags below are recalculated from Model.Status on every PopulateTask call.
    /// </summary>
    [ObservableProperty] private bool canStartProgress;
    [ObservableProperty] private bool isComplete;
    /// <summary>
    /// True only for Submitted, which is a subset of IsComplete.
    /// </summary>
    [ObservableProperty] private bool canNotComplete;
    /// <summary>
    /// Kept in step with ExecutionViewModel.IsValid() by CheckCompleteness while a task is in
    /// progress.
    /// </summary>
    [ObservableProperty] private bool canComplete;
    [ObservableProperty] private bool inProgress;
    /// <summary>
    /// Guards PopulateTask so the execution item is loaded once per InitializeAsync.
    /// </summary>
    [ObservableProperty] private bool isLoaded;

    /// <summary>
    /// Null until PopulateExecutionItem runs, so only an in-progress task has one.
    /// </summary>
    [ObservableProperty] private TaskExecutionViewModel executionViewModel;

    [ObservableProperty] private bool showLoading;
    [ObservableProperty] private string loadingMessage;
    [ObservableProperty] private TaskExecutionItem executionItem;

    public TaskDetailsPageViewModel(
        TaskViewModel taskViewModel,
        IMediator mediator, 
        ILogger<TaskExecutionStepViewModel> logger,
        IPopupService popupService,
        NavigationService navigationService)
    {
        _mediator = mediator;
        _logger = logger;
        _popupService = popupService;
        _navigationService = navigationService;
        TaskViewModel = taskViewModel;
    }

    /// <summary>
    /// The task loaded by InitializeAsync, which every other method reads. Status changes made by
    /// the commands are written here before the task cache is updated.
    /// </summary>
    private TaskMapItem  Model { get; set; }

    public async Task InitializeAsync(Guid id)
    {
        _logger.LogInformation($"PAGE TASK PROGRESS | LOADING TASK {id}");

        // Resetting IsLoaded lets PopulateTask load the execution item again when the page is
        // reused for another task.
        IsLoaded = false;
        ShowLoading = true;

        Pelrolia.Field.Core.Apis.Tasks.ViewModels.TaskMapItem model = await _mediator.Send(new GetTask.Request(id));

        Model = model;
        Description = Model.Description;

        // For a task that has not started, this call waits on the start confirmation popup, so
        // TaskViewModel.Initialize runs only after the user answers.
        await PopulateTask();
        
        TaskViewModel.Initialize(model);
    }

    private async Task PopulateTask()
    {
        try
        {
            ShowLoading = true;
            LoadingMessage = "Loading Task";

            // Outstanding, Held and ReadyToReIssue are the statuses from which a task may be
            // started.
            CanStartProgress = Model.Status is TaskItemStatusEnum.Outstanding 
                or TaskItemStatusEnum.Held 
                or TaskItemStatusEnum.ReadyToReIssue;

            IsComplete = Model.Status is TaskItemStatusEnum.Completed 
                or TaskItemStatusEnum.Submitted;

            CanNotComplete = Model.Status is TaskItemStatusEnum.Submitted;

            InProgress = Model.Status is TaskItemStatusEnum.InProgress;

            // The branches are chosen from the flags above. For example, InProgress loads an
            // editable execution item, and Completed or Submitted loads a read-only one. An
            // Outstanding task matches neither branch and has InProgress false, so it shows the
            // start prompt. An in-progress task that is already loaded does nothing here, and
            // StartProgressAsync depends on that when it calls back into this method.
            if (InProgress && IsLoaded == false)
            {
                await PopulateExecutionItem();
            }
            else if (IsComplete && IsLoaded == false)
            {
                await PopulateStaticItem();
            }
            else
            {
                if (InProgress == false)
                {
                    await StartProgressAsync();
                }
            }

            LoadingMessage = "Ready!";
        }
        catch (Exception exception)
        {
            // This catches failures from LoadExecution and from the popups. The user sees the
            // error and is sent back to the tasks context rather than being left on a half-built
            // page.
            _logger.LogError(exception, $"Error Populating Execution Model {Model.Title}");
            
            await ErrorPopupFactory.ShowErrorPopupAsync(_popupService, exception);

            WeakReferenceMessenger.Default.Send(new SwitchContextMessage(new SwitchContextEntity { Context =  ContextType.TasksContext}));
        }

        // Runs after both success and failure, so the loading overlay always clears.
        ShowLoading = false;
    }

    /// <summary>
    /// A completed task gets no TaskExecutionViewModel, so the command methods that use
    /// ExecutionViewModel are meant for an in-progress task.
    /// </summary>
    private async Task PopulateStaticItem()
    {
        ExecutionItem = await LoadExecution();

        IsLoaded = true;
    }

    private async Task PopulateExecutionItem()
    {
        ExecutionItem = await LoadExecution();

        // A new view model is built on every call, wrapping the loaded item.
        ExecutionViewModel = new TaskExecutionViewModel(ExecutionItem, _mediator, _logger, _popupService);
        
        // Any property change on the execution view model recalculates CanComplete.
        ExecutionViewModel.PropertyChanged += CheckCompleteness;

        ExecutionViewModel.IsLoaded = true;

        // Sets the initial value, because CheckCompleteness only fires on later changes.
        CanComplete = ExecutionViewModel.IsValid();

        IsLoaded = true;
    }

    private void CheckCompleteness(object? sender, PropertyChangedEventArgs e)
    {
        CanComplete = ExecutionViewModel.IsValid();
    }

    /// <summary>
    /// The server copy is fetched first, then stamped with the task's id and identifier, and a
    /// cached copy replaces it if one exists. The result is also assigned to ExecutionItem here,
    /// and callers assign it again.
    /// </summary>
    private async Task<TaskExecutionItem> LoadExecution()
    {
        ExecutionItem = await _mediator.Send(new GetExecutionItem.Request(Model.Id));

        if (ExecutionItem == null)
        {
            // A missing execution record stops loading and is reported by PopulateTask's catch.
            throw new Exception($"No Execution Model can be found for Task {Model.Id}");
        }

        ExecutionItem.TaskId = Model.Id;
        ExecutionItem.TaskIdentifier = Model.Identifier;

        //  Load Execution item from tyhe Cache
        _logger.LogInformation($"Loading Execution {ExecutionItem.Id} - {ExecutionItem.TaskTarget.Identifier}");
        
        // The key is per execution id. For example, the id 7f3c… gives Task_Execution_7f3c….
        string key = $"Task_Execution_{ExecutionItem.Id}";
        IBlobCache? cache = BlobCache.LocalMachine;

        try
        {
            // When the key is present, the cached object replaces the server copy entirely, along
            // with any fields stamped on it above.
            ExecutionItem = await cache.GetObject<TaskExecutionItem>(key);
        }
        catch (KeyNotFoundException exception)
        {
            // With no cached progress yet, a fresh execution item is built from the server copy; a
            // completed one is shown as it was sent.
            if (!IsComplete)
                ExecutionItem = await _mediator.Send(new Pelrolia.Field.Core.Tasks.FieldTasks.InitializeExecutionItem.Request(ExecutionItem));
        }

        return ExecutionItem;
    }

    [RelayCommand]
    public void CanNotCompleteTriggered()
    {
        
    }

    /// <summary>
    /// On confirmation, Model switches to InProgress, the execution item is loaded and timestamped,
    /// then saved. The start command goes to the API in the background, the task cache is updated,
    /// and the flags are refreshed.
    /// </summary>
    [RelayCommand]
    public async Task StartProgressAsync()
    {
        TaskExecutionDirtyItem dirtyItem;

        //  Prompt to see if we can start the task
        var result = await _popupService.ShowPopupAsync<ConfirmationPopupViewModel>(viewModel =>
        {
            viewModel.Header = "Start Task";
            viewModel.ContentText = "Starting this task will lock the task to you and begin to track your actions as you progress to complete it, would you like to continue?";
            viewModel.ConfirmButtonText = "Start Task";
            viewModel.CancelButtonText = "No, Cancel";
            viewModel.ConfirmationType = ConfirmationTypeEnum.Start;
            viewModel.Icon = "\uF04B"; 
            viewModel.SetStyle();
        });

        // A non-bool result (the popup closed without a choice) leaves the page as it is, with no
        // navigation.
        if (result is not bool confirmed)
        {
            return;
        }

        if (confirmed == false)
        {
            // needs to return to where we were
            WeakReferenceMessenger.Default.Send(new SwitchContextMessage(new SwitchContextEntity { Context =  ContextType.TasksContext}));
            return;
        }

        try
        {
            // Exceptions from the background Task.Run below are not caught by this handler,
            // because the method does not await it.
            _logger.LogInformation($"Button Click | Start Task (Status = 4) | Execution Model {Model.Id} - {Model.Identifier}");

            // Set the status of the model to In progress
            Model.Status = TaskItemStatusEnum.InProgress;
            
            // Target should be set before we save as that needs the target
            await PopulateExecutionItem();

            // Update the item with the current date time
            ExecutionViewModel.StartedOn = DateTimeOffset.Now;

            // Save the item (Save as dirty to send to the API
            dirtyItem = await ExecutionViewModel.Save(false);

            // Send the start to the API
            _ = Task.Run( async () =>
            {
                // Send the start to the API
                await _mediator.Send(new Pelrolia.Field.Core.Execution.StartExecutionItem.Command(dirtyItem));
            });

            // Update the cached task
            await _mediator.Send(new UpdateTaskCache.Request(Model));

            // The status is now InProgress and IsLoaded was set by PopulateExecutionItem, so this
            // only recalculates the flags and loads nothing.
            PopulateTask();
            
            CanComplete = ExecutionViewModel.IsValid();

            // Lets other listeners see the task's new status.
            WeakReferenceMessenger.Default.Send(new TaskUpdatedMessage(Model));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, $"There was an exception starting task: {Model.Id}: {Model.Title}");
 
            await ErrorPopupFactory.ShowErrorPopupAsync(_popupService, exception);
        }
    }

    /// <summary>
    /// The same confirm, save and notify sequence as StartProgressAsync. It resets Model to
    /// Outstanding and, after the background release command is queued, returns to the tasks
    /// context. It uses ExecutionViewModel, so it applies to a task loaded in progress.
    /// </summary>
    [RelayCommand]
    public async Task ReleaseTaskAsync()
    {
        //  Prompt to see if we can release the task
        var result = await _popupService.ShowPopupAsync<ConfirmationPopupViewModel>(viewModel =>
        {
            viewModel.Header = "Release Task";
            viewModel.ContentText = "Are you sure you want to release this task from your assignment? This will remove the associated progress and reset the task to Outstanding";
            viewModel.ConfirmButtonText = "Yes, Release Task";
            viewModel.CancelButtonText = "No, Cancel";
            viewModel.ConfirmationType = ConfirmationTypeEnum.Stop;
            viewModel.Icon = "\uF2EA"; 
            viewModel.SetStyle();
        });

        if (result is not bool confirmed)
        {
            return;
        }

        // Declining only closes the popup. Unlike declining the start prompt, the user stays on
        // the page.
        if (confirmed == false) return;

        try
        {
            _logger.LogInformation($"Button Click | Release Task (Status = 1) | Execution Model {Model.Id} - {Model.Identifier}");

            // Set the status of the model to Outstanding (this is nearly redundant as after this its going back to the map)
            Model.Status = TaskItemStatusEnum.Outstanding;
            
            // Save the item (Save as dirty to send to the API
            await ExecutionViewModel.Save(true);

            // Send the release to the API
            _ = Task.Run( async () =>
            {
                // Send the release to the API
                await _mediator.Send(new ReleaseExecutionItem.Command(ExecutionItem.Id));
            });

            // Update the cached task
            await _mediator.Send(new UpdateTaskCache.Request(Model));
            
            // The switch-context message is sent before TaskUpdatedMessage, so navigation starts
            // first.
            WeakReferenceMessenger.Default.Send(new SwitchContextMessage(new SwitchContextEntity {Context = ContextType.TasksContext}));

            WeakReferenceMessenger.Default.Send(new TaskUpdatedMessage(Model));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, $"There was an exception releasing task: {Model.Id}: {Model.Title}");
 
            await ErrorPopupFactory.ShowErrorPopupAsync(_popupService, exception);
        }
    }

    /// <summary>
    /// Marks the task Submitted, which PopulateTask treats as both complete and can-not-complete.
    /// The reason sent is CanNotCompleteReason as bound from the page.
    /// </summary>
    [RelayCommand]
    public async Task CanNotCompleteTaskAsync()
    {
        //  Prompt to see if the task can not be completed
        var result = await _popupService.ShowPopupAsync<ConfirmationPopupViewModel>(viewModel =>
        {
            viewModel.Header = "Can Not Complete";
            viewModel.ContentText = "Are you sure you want to mark this task as 'Can Not Complete'?";
            viewModel.ConfirmButtonText = "Yes, Submit Task";
            viewModel.CancelButtonText = "No, Cancel";
            viewModel.ConfirmationType = ConfirmationTypeEnum.Stop;
            viewModel.Icon = "\uF05E"; 
            viewModel.SetStyle();
        });

        if (result is not bool confirmed)
        {
            return;
        }
        if (confirmed == false) return;

        try
        {
            // The background command reads ExecutionItem.Id and CanNotCompleteReason when it runs,
            // not at this point.
            _logger.LogInformation($"Button Click | Can Not Complete Task (Status = 6) | Execution Item {Model.Id} - {Model.Identifier}");
            
            // Set the status of the model to Submitted (this is nearly redundant as after this its going back to the map)
            Model.Status = TaskItemStatusEnum.Submitted;
            
            // Save the item (Save as dirty to send to the API
            await ExecutionViewModel.Save(true);

            // Send the can not complete to the API
            _ = Task.Run(async () =>
            {
                // Send the can not complete to the API
                await _mediator.Send(new CanNotCompleteExecutionItem.Command()
                {
                    Id = ExecutionItem.Id, 
                    Reason = CanNotCompleteReason
                });
            });

            // Update the cached task
            await _mediator.Send(new UpdateTaskCache.Request(Model));
            
            WeakReferenceMessenger.Default.Send(new SwitchContextMessage(new SwitchContextEntity {Context = ContextType.TasksContext}));

            WeakReferenceMessenger.Default.Send(new TaskUpdatedMessage(Model));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, $"There was an exception releasing task: {Model.Id}: {Model.Title}");
 
            await ErrorPopupFactory.ShowErrorPopupAsync(_popupService, exception);
        }
    }
    
    /// <summary>
    /// Sets Model to Completed, saves, queues the background complete command, updates the task
    /// cache and returns to the tasks context. The page's CanComplete flag, which follows
    /// ExecutionViewModel.IsValid(), is not checked inside this method.
    /// </summary>
    [RelayCommand]
    public async Task CompleteAsync()
    {
        //  Prompt to see if we can complete the task
        var result = await _popupService.ShowPopupAsync<ConfirmationPopupViewModel>(viewModel =>
        {
            viewModel.Header = "Complete Task";
            viewModel.ContentText = "Are you sure you want to mark this task as 'Completed'?";
            viewModel.ConfirmButtonText = "Yes, Submit Task";
            viewModel.CancelButtonText = "No, Cancel";
            viewModel.ConfirmationType = ConfirmationTypeEnum.Add;
            viewModel.Icon = "\uF00C"; 
            viewModel.SetStyle();
        });
        
        if (result is not bool confirmed)
        {
            return;
        }

        if (confirmed == false) return;

        try
        {

            // As in the other commands, the local save and cache update finish before this method
            // returns, while the API call runs separately.
            _logger.LogInformation($"Button Click | Complete Task (Status = 3) | Execution Item {Model.Id} - {Model.Identifier}");
            
            // Set the status of the model to Completed (this is nearly redundant as after this its going back to the map)
            Model.Status = TaskItemStatusEnum.Completed;
            
            // Save the item (Save as dirty to send to the API
            await ExecutionViewModel.Save(true);

            // Send the completion to the API
            _ = Task.Run(async () =>
            {
                // Send the completion to the API
                await _mediator.Send(new CompleteExecutionItem.Command(ExecutionItem.Id));
            });

            // Update the cached task
            await _mediator.Send(new UpdateTaskCache.Request(Model));
            
            // After this the page is left, and a later visit goes through InitializeAsync again.
            WeakReferenceMessenger.Default.Send(new SwitchContextMessage(new SwitchContextEntity {Context = ContextType.TasksContext}));

            WeakReferenceMessenger.Default.Send(new TaskUpdatedMessage(Model));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, $"There was an exception releasing task: {Model.Id}: {Model.Title}");
 
            await ErrorPopupFactory.ShowErrorPopupAsync(_popupService, exception);
        }
    }
}
