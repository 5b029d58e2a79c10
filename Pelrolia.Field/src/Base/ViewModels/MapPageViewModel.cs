/*
 * Drives a map page that lists field tasks read from a local cache through MediatR and shows each
 * task as a pin on a map. InitializeAsync builds the map, centres it on the device, reads the
 * totals and loads the first page, and LoadMore appends later pages of 50 tasks sorted by
 * distance. Task-update messages, location changes and searches replace or add rows in Tasks, and
 * task-update messages also replace pins. Pin and map clicks switch between the list and detail
 * views through the drawer service. StartSync runs a full sync off the UI thread and then
 * reinitializes the map from the refreshed cache.
 */
using System.Collections.ObjectModel;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Common.Controls.Drawer;
using Pelrolia.Field.Common.Helpers.Maps;
using Pelrolia.Field.Common.Messaging;
using Pelrolia.Field.Common.QrCode;
using Pelrolia.Field.Common.Tasks;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Sync;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;
using Colors = Microsoft.Maui.Graphics.Colors;
using Map = Microsoft.Maui.Controls.Maps.Map;
using TaskMapItem = Pelrolia.Field.Core.Apis.Tasks.ViewModels.TaskMapItem;

namespace Pelrolia.Field.Base.ViewModels;

public partial class MapPageViewModel : ObservableObject
{
    /// <summary>
    /// Null until InitializeAsync runs, which replaces it with a new Map each time; the update
    /// handler, LoadMore and ShowTaskDetails all draw on it.
    /// </summary>
    [ObservableProperty] private Map map;
    [ObservableProperty] private string searchTerm;
    [ObservableProperty] private bool needsSync;
    [ObservableProperty] private bool isSyncing;
    [ObservableProperty] private bool isOffline;
    [ObservableProperty] private string syncMessage;
    /// <summary>
    /// Rows bound to the list; InitializeAsync and a failed search replace the collection, while
    /// searches and distance refreshes clear and refill it.
    /// </summary>
    [ObservableProperty] private ObservableCollection<TaskViewModel> tasks = new();
    [ObservableProperty] private bool showList;
    [ObservableProperty] private bool showDetails;
    [ObservableProperty] private TaskViewModel? selectedTask;
    [ObservableProperty] private int total;
    /// <summary>
    /// Set by LoadTotals, which counts a task as completed when its status is Success or Cancelled.
    /// </summary>
    [ObservableProperty] private int completed;

    /// <summary>
    /// Stops LoadMore from running twice at once: a call made while another is awaiting the cache
    /// returns without adding anything.
    /// </summary>
    bool _isLoadingMore;
    /// <summary>
    /// Zero-based index of the next page of _take tasks that LoadMore will read.
    /// </summary>
    int _page;
    int _take = 50;
    private Location? CurrentLocation { get; set; }
    /// <summary>
    /// One permit, taken only while an updated task is read and its pin replaced, and released in a
    /// finally block.
    /// </summary>
    private readonly SemaphoreSlim _taskUpdates = new(1, 1);
    public bool IsInitialized { get; set; }

    #region Services

    private readonly IMediator _mediator;
    private readonly IConnectivityService _connectivityService;
    private readonly ILogger<MapPageViewModel> _logger;
    private readonly LocationService _locationService;
    private readonly DrawerService _drawerService;
    private readonly NavigationService _navigationService;
    private readonly IPopupService _popupService;

    #endregion

    public MapPageViewModel(IMediator mediator, IConnectivityService connectivityService,
        ILogger<MapPageViewModel> logger, LocationService locationService, DrawerService drawerService,
        NavigationService navigationService, IPopupService popupService)
    {
        _mediator = mediator;
        _connectivityService = connectivityService;
        _logger = logger;
        _locationService = locationService;
        _drawerService = drawerService;
        _navigationService = navigationService;
        _popupService = popupService;


        // Connectivity events keep IsOffline, NeedsSync and SyncMessage current, and location
        // events re-sort the list by distance.
        _connectivityService.SyncUpdated += SyncUpdated;
        _connectivityService.SynchingChanged += SynchingChanged;
        _connectivityService.ConnectivityChanged += ConnectivityChanged;
        _locationService.LocationChanged += RefreshDistances;

        // The messenger holds this view model weakly, so the registration does not keep it alive.
        WeakReferenceMessenger.Default.Register<object, SwitchContextMessage>(this, async (r, m) =>
        {
            _navigationService.NavigateToContext(m.Value);
        });

        WeakReferenceMessenger.Default.Register<object, Core.Tasks.FieldTasks.TaskUpdatedMessage>(this,
            async (r, m) =>
            {
                // A map not loaded yet is left alone: it loads every task from the cache when it
                // is first shown.
                if (Map == null) return;

                // Updates are read and placed one at a time, so the last placed is the one read last,
                // however the cache's answers come back.
                TaskViewModel viewModel;
                await _taskUpdates.WaitAsync();
                try
                {
                    TaskMapItem updatedTask =
                        await _mediator.Send(new Core.Tasks.FieldTasks.GetTask.Request(m.Value.Id));

                    // Rows are matched by task Id; a task not yet listed is appended at the end
                    // rather than placed in distance order.
                    viewModel = Tasks.FirstOrDefault(x => x.TaskModel.Id == m.Value.Id);
                    if (viewModel == null)
                    {
                        viewModel = new();
                        viewModel.Initialize(updatedTask);
                        Tasks.Add(viewModel);
                    }
                    else
                    {
                        viewModel.Initialize(updatedTask);
                    }


                    var pin = new FieldPin(updatedTask.Status)
                    {
                        FieldId = updatedTask.Id,
                        Label = updatedTask.Title,
                        Location = new Location(updatedTask.Latitude, updatedTask.Longitude)
                    };

                    // The row captured here may be replaced later, so Listed finds the row now
                    // listed with the same Id.
                    pin.MarkerClicked += async (s, args) =>
                    {
                        _logger.LogInformation($"MAP/CONTROL | PIN_CLICKED | pin clicked for item {updatedTask.Id}.");
                        await ShowTaskDetails(Listed(viewModel));
                    };

                    // Every pin of the task is removed and the new one added in one main-thread pass,
                    // so updates that come close together leave the task one pin.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        foreach (var oldPin in Map.Pins.OfType<FieldPin>().Where(x => x.FieldId == updatedTask.Id).ToList())
                            Map.Pins.Remove(oldPin);
                        Map.Pins.Add(pin);
                    });
                }
                finally
                {
                    _taskUpdates.Release();
                }

                // Totals are recounted after the permit is released, and the updated task is then
                // selected and shown in the detail view.
                await LoadTotals();

                await ShowTaskDetails(viewModel);
            });
    }


    /// <summary>
    /// Going offline clears both sync flags; coming back online asks the cache whether any tasks
    /// are still waiting to be sent.
    /// </summary>
    private async void ConnectivityChanged(object? sender, EventArgs e)
    {
        IsOffline = !_connectivityService.IsConnected();

        if (IsOffline)
        {
            IsSyncing = false;
            NeedsSync = false;
        }
        else
        {
            NeedsSync = await _mediator.Send(new Core.Cache.HasOutstandingTasks.Request());
        }
    }

    /// <summary>
    /// Only re-reads connectivity; IsSyncing itself is set and cleared by StartSync.
    /// </summary>
    private async void SynchingChanged(object? sender, EventArgs e)
    {
        IsOffline = !_connectivityService.IsConnected();
    }

    private void SyncUpdated(object? sender, EventArgs e)
    {
        // Only SyncUpdatedEventArgs carry a message; any other event args leave SyncMessage as it
        // was.
        if (e is SyncUpdatedEventArgs args) SyncMessage = args?.Message;
    }


    /// <summary>
    /// Any exception is logged and not rethrown, and IsInitialized is set only when every step has
    /// completed.
    /// </summary>
    public async Task InitializeAsync()
    {
        await _drawerService.CloseDrawer();
        _logger.LogInformation("MAP | INITIALIZE | Initializing Map");
        try
        {
            Map = new Map
            {
                MapType = MapType.Hybrid,
                IsShowingUser = true
            };
            IsOffline = !_connectivityService.IsConnected();
            NeedsSync = await _mediator.Send(new Core.Cache.HasOutstandingTasks.Request());

            Map.Pins.Clear();
            CurrentLocation = await _locationService.GetLocation();
            // Awaited before the first page is read, because LoadMore sorts tasks by their
            // Distance.
            await _locationService.UpdateTaskDistances();

            // With no known location the map keeps its default region.
            if (CurrentLocation != null)
            {
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(
                    CurrentLocation, Distance.FromKilometers(1)));
            }


            // The handler is attached to the new Map, so a tap on the map returns to the list,
            // clears the selection and closes the drawer.
            Map.MapClicked += async (s, e) =>
            {
                _logger.LogInformation("MAP/CONTROL | MAP_CLICKED | Map clicked, resetting views.");
                DisplayList();
                await _drawerService.CloseDrawer();
            };


            // Paging restarts and Tasks is emptied before LoadMore, so it reads page 0 into an
            // empty list.
            _page = 0;
            await LoadTotals();
            Tasks = new();
            await LoadMore();
            DisplayList();
            IsInitialized = true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "MAP | INITIALIZE_EXCEPTION | Exception occurred during initialization.");
        }
    }

    /// <summary>
    /// Reads every cached task. For example, with 10 tasks of which 3 are Success and 1 is
    /// Cancelled, Total is 10 and Completed is 4.
    /// </summary>
    private async Task LoadTotals()
    {
        var tasks = await _mediator.Send(new Core.Tasks.FieldTasks.GetTasks.Request());
        Total = tasks.Count;
        Completed = tasks.Count(x =>
            x.Status == Core.Tasks.Views.TaskItemStatusEnum.Success ||
            x.Status == Core.Tasks.Views.TaskItemStatusEnum.Cancelled);
    }

    [RelayCommand]
    public async Task ShowTaskDetails(TaskViewModel task)
    {
        if (task == null)
            return;

        _logger.LogInformation("MAP/CONTROL | SHOW_DETAILS | Showing details for task: " + task.Name);

        SelectedTask = task;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Map.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Location(task.TaskModel.Latitude, task.TaskModel.Longitude), Distance.FromKilometers(1)));
        });

        DisplayDetails();
        await _drawerService.PeekDrawer();
    }


    /// <summary>The row now listed for the task (the device's moves and a search replace the rows), else the one
    /// the pin was made with.</summary>
    private TaskViewModel Listed(TaskViewModel task) => Tasks.FirstOrDefault(x => x.TaskModel.Id == task.TaskModel.Id) ?? task;

    /// <summary>
    /// ShowList and ShowDetails are always set opposite to each other; DisplayDetails keeps the
    /// SelectedTask set by its caller.
    /// </summary>
    private void DisplayList()
    {
        ShowList = true;
        ShowDetails = false;
        SelectedTask = null;
    }

    private void DisplayDetails()
    {
        ShowList = false;
        ShowDetails = true;
    }


    private async void RefreshDistances(object? sender, GeolocationLocationChangedEventArgs geolocationLocationChangedEventArgs)
    {
        await RefreshTaskDistances();
    }

    /// <summary>
    /// First copies each cached task's distance text onto its existing row, then rebuilds the whole
    /// list from the cache in order of Distance.
    /// </summary>
    public async Task RefreshTaskDistances()
    {
        var tasks = await _mediator.Send(new Core.Tasks.FieldTasks.GetTasks.Request());

        foreach (var item in Tasks)
        {
            var task = tasks.FirstOrDefault(x => x.Id == item.TaskModel.Id);
            if (task != null)
            {
                item.TaskModel = item.TaskModel;
                item.Distance = task.PrettyDistance;
            }
        }


        // Queued, so the method returns before the list is rebuilt. With 120 tasks and _take 50,
        // _page becomes (120 + 49) / 50 = 3.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var orderedItems = tasks.OrderBy(x => x.Distance).ToList();
            Tasks.Clear();

            foreach (var task in orderedItems)
            {
                var taskViewModel = new TaskViewModel();
                taskViewModel.Initialize(task);
                Tasks.Add(taskViewModel);
            }

            // Every task is listed now, so LoadMore goes on past them rather than listing a page again.
            _page = (orderedItems.Count + _take - 1) / _take;
        });
    }

    [RelayCommand]
    async Task SearchAsync()
    {
        var log = $"MAP/CONTROL | SEARCH: {SearchTerm} | ";
        try
        {
            Tasks.Clear();

            var tasks = await _mediator.Send(new Core.Tasks.FieldTasks.GetTasks.Request());

            // A null SearchTerm makes Contains throw, so the catch block reloads the first page
            // instead.
            tasks = tasks.Where(x => x.Title.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase)).ToList();

            log += $"FOUND : {tasks.Count} TASKS";
            _logger.LogInformation(log);

            foreach (var task in tasks)
            {
                var taskViewModel = new TaskViewModel();
                taskViewModel.Initialize(task);
                Tasks.Add(taskViewModel);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, log + " FAILED | RESET TASK LIST");
            // A new collection and page 0 make LoadMore start again from the nearest tasks.
            Tasks = new();
            _page = 0;
            await LoadMore();
        }
    }


    [RelayCommand]
    public async Task SearchFocused()
    {
        await _drawerService.OpenDrawer();
    }


    [RelayCommand]
    async Task LoadMore()
    {
        if (_isLoadingMore) return;
        _isLoadingMore = true;

        // An empty list means the first page is read, whatever _page held.
        if (Tasks.Count == 0)
            _page = 0;

        var foundTasks = await _mediator.Send(new Core.Tasks.FieldTasks.GetTasks.Request());

        var pagedTasks = foundTasks
            .OrderBy(x => x.Distance)
            .ToList()
            .Skip(_page * _take)
            .Take(_take)
            .ToList();
        
        _logger.LogInformation($"MAP/CONTROL | LOADING TASKS | page: {_page} | take: {_take} | total: {Tasks.Count} | pagedCount: {pagedTasks.Count} ");

        if (pagedTasks.Count > 0)
        {
            var newViewModels = pagedTasks.Select(dto =>
            {
                var vm = new TaskViewModel();
                vm.Initialize(dto);
                return vm;
            }).ToList();

            var pins = new List<FieldPin>();
            foreach (var vm in newViewModels)
            {
                var pin = new FieldPin(vm.TaskModel.Status)
                {
                    FieldId = vm.TaskModel.Id,
                    Label = vm.TaskModel.Title,
                    Location = new Location(
                        vm.TaskModel.Latitude,
                        vm.TaskModel.Longitude
                    )
                };
                pin.MarkerClicked += async (s, args) =>
                {
                    _logger.LogInformation($"MAP/CONTROL | PIN_CLICKED | pin clicked for item {vm.TaskModel.Id}.");
                    await ShowTaskDetails(Listed(vm));
                };
                pins.Add(pin);
            }

            // Rows and pins are added on the main thread without waiting. _page advances at once,
            // so the next call reads the following page even before these rows appear.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                foreach (var vm in newViewModels)
                    Tasks.Add(vm);
                foreach (var pin in pins)
                    Map.Pins.Add(pin);
            });

            // An empty page leaves _page where it was, so later calls ask for the same page again.
            _page++;
        }

        _isLoadingMore = false;
    }


    [RelayCommand]
    public void GoToSettings()
    {
        _navigationService.Navigate(PageDirectory.Settings);
    }
    
    
    [RelayCommand]
    public async Task ScanCode()
    {
        // Only a Guid result starts an inventory lookup; any other result, such as a closed popup,
        // is ignored.
        var result = await _popupService.ShowPopupAsync<QRCodePopupViewModel>(CancellationToken.None);

        if (result is Guid guid)
        {
            await _mediator.Send(new Core.Inventory.FindInventoryItem.Request(guid));
        }
    }



    [RelayCommand]
    public void StartSync()
    {
        // The screen is kept on while syncing, and the background task turns it off again on both
        // success and failure.
        MainThread.BeginInvokeOnMainThread(() => { DeviceDisplay.KeepScreenOn = true; });

        // A tap during a sync only sets the screen flag again.
        if (!IsSyncing)
        {
            IsSyncing = true;
            SyncMessage = "Syncing...";
            // Started without being awaited, so the command returns at once while the sync runs on
            // the thread pool.
            Task.Run(async () =>
            {
                try
                {
                    _connectivityService.ResetSpottyServiceMode();
                    _connectivityService.ResetOfflineMode();
                    await _mediator.Send(new SyncAndResetData.Command());
                    // The reset replaced the cached tasks, so the map is loaded again from them.
                    await MainThread.InvokeOnMainThreadAsync(InitializeAsync);
                    // Cleared only when the sync command has not thrown; InitializeAsync logs its
                    // own exceptions instead of throwing them.
                    NeedsSync = false;
                }
                catch (Exception e)
                {
                    // A failed sync ends too, so a later tap syncs again and the screen can go off.
                    _logger.LogError(e, "MAP | SYNC_EXCEPTION | Exception occurred during sync.");
                }
                // Reached after success or a logged failure, so both IsSyncing and IsOffline are
                // reset either way.
                IsSyncing = false;
                IsOffline = !_connectivityService.IsConnected();
                MainThread.BeginInvokeOnMainThread(() => { DeviceDisplay.KeepScreenOn = false; });
            });
        }
    }
}
