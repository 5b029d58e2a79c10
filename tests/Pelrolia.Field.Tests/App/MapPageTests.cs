/*
 * Runs the map page's jobs against the server store: listing and pinning tasks nearest first,
 * paging and search, selecting and starting a task, syncing offline work, QR scanning, and changes
 * to status and location. OnTheMap brings each test to the map and can change the server's data
 * first through a hook. The helpers change task state on the device through MediatR requests, or
 * read it from the store under its lock. UI state that the map changes is read on
 * PhoneDevice.MainThread, and asserts poll with FieldApp.Until.
 */
using System.Reactive.Linq;
using Akavache;
using BarcodeScanning;
using CommunityToolkit.Maui.Views;
using MediatR;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.ViewModels;
using Pelrolia.Field.Base.Views;
using Microsoft.Maui;
using Pelrolia.Field.Common.Confirmation;
using Pelrolia.Field.Common.Helpers.Maps;
using Pelrolia.Field.Common.QrCode;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Inventory;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Core.Tasks.Views;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using Pelrolia.Field.Tests.Support;
using Xunit;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace Pelrolia.Field.Tests.App;

/// <summary>The map page's jobs, as a technician does them against the server stand-in.</summary>
[Collection(PhoneCollection.Name)]
public class MapPageTests
{
    /// <summary>
    /// Ids of seed tasks that the tests act on; the names are only how the tests refer to them.
    /// </summary>
    static readonly Guid Tag = Guid.Parse("70000000-0000-0000-0000-000000000002");
    static readonly Guid InProgress = Guid.Parse("70000000-0000-0000-0000-000000000004");
    static readonly Guid Visit = Guid.Parse("70000000-0000-0000-0000-000000000006");

    /// <summary>The server's data set by <paramref name="before"/>, then signed in to the map as a user does.</summary>
    static async Task<(FieldApp App, MapPage Page, MapPageViewModel Map)> OnTheMap(Func<FieldApp, Task> before = null)
    {
        // The before hook runs ahead of sign-in, so the map's first load already sees the changed
        // data.
        var app = await FieldApp.OnTheMapAsync(before: before);
        // OnTheMapAsync has reached the map by now, so the current page is a MapPage.
        var page = (MapPage)app.CurrentPage;
        return (app, page, (MapPageViewModel)page.BindingContext);
    }

    /// <summary>The task completed on the device while offline: its execution item waits to be sent.</summary>
    static async Task CompletedOffline(FieldApp app, Guid taskId)
    {
        var mediator = app.Get<IMediator>();
        var connectivity = app.Get<IConnectivityService>();
        // Offline mode keeps the completion queued on the device instead of sent.
        connectivity.SetToOfflineMode();
        var item = await mediator.Send(new GetExecutionItem.Request(taskId));
        // A JSON round trip copies the execution item's fields into a dirty item, leaving the
        // fetched object untouched.
        var dirty = JsonConvert.DeserializeObject<TaskExecutionDirtyItem>(JsonConvert.SerializeObject(item));
        (dirty.StartDate, dirty.ReadyToCommit) = (DateTimeOffset.Now, true);
        // The dirty item is stored under its execution key before the complete command runs.
        await BlobCache.LocalMachine.InsertObject($"Task_Execution_{dirty.Id}", dirty);
        await mediator.Send(new CompleteExecutionItem.Command(dirty.Id));
        // Offline mode is reset so a later sync can send the queued item.
        connectivity.ResetOfflineMode();
    }

    /// <summary>A task's status changed on the device, as the task page records it (on the main thread).</summary>
    static Task SetStatus(FieldApp app, Guid taskId, TaskItemStatusEnum status) => PhoneDevice.MainThread.RunAsync(async () =>
    {
        var mediator = app.Get<IMediator>();
        // Fetched and recached on the main thread, as the task page does.
        var task = await mediator.Send(new GetTask.Request(taskId));
        task.Status = status;
        await mediator.Send(new UpdateTaskCache.Request(task));
    });

    static TaskItemStatus OnServer(FieldApp app, Guid id)
    {
        // Read under the store's lock, since the app's server calls change the same data.
        lock (app.Store.Gate) return app.Store.FindTask(id).Status;
    }

    /// <summary>The task's pins, read on the main thread where the map changes them.</summary>
    static List<FieldPin> PinsOf(MapPageViewModel map, Guid id) =>
        PhoneDevice.MainThread.RunAsync(() => map.Map.Pins.OfType<FieldPin>().Where(p => p.FieldId == id).ToList()).Result;

    /// <summary>55 more tasks on the server, each further from the device than the seed's.</summary>
    static Task FarTasks(FieldApp app)
    {
        lock (app.Store.Gate)
        {
            // Each new task copies the first seed task's template, target, area and execution, so
            // it differs only by id, name and position.
            var model = app.Store.Data.Tasks[0];
            // Latitude rises by 0.05 + i × 0.001: i = 1 gives +0.051 and i = 55 gives +0.105, so
            // each task is further than the last and Far 55 is the furthest.
            for (var i = 1; i <= 55; i++)
                app.Store.Data.Tasks.Add(new TaskState
                {
                    Id = Guid.NewGuid(), ExecutionId = Guid.NewGuid(), Identifier = $"FAR-{i}", Title = $"Far {i}", TemplateId = model.TemplateId,
                    Template = model.Template, TargetType = model.TargetType, TargetId = model.TargetId, AreaId = model.AreaId, Status = TaskItemStatus.Outstanding,
                    Latitude = model.Latitude + 0.05 + i * 0.001, Longitude = model.Longitude, Execution = model.Execution,
                });
        }
        // Nothing awaits; the completed task fits the Func<FieldApp, Task> hook.
        return Task.CompletedTask;
    }

    static (double, double) Center(MapPageViewModel map) => (map.Map.VisibleRegion.Center.Latitude, map.Map.VisibleRegion.Center.Longitude);

    [Fact]
    public async Task Opening_lists_and_pins_the_tasks_nearest_first_around_the_device_with_the_totals()
    {
        var (app, page, map) = await OnTheMap();
        await using var _ = app;

        // The seed's six tasks, nearest the device first.
        Assert.Equal(["Inspect NR-1003", "Inspect NR-1001", "Visit Ridge Yard", "Tag NR-1002", "Inspect LS-2002", "Inspect LS-2001"],
            map.Tasks.Select(t => t.Name));
        // Pin ids match the listed task ids once sorted, so there is one pin per listed task.
        Assert.Equal(map.Tasks.Select(t => t.TaskModel.Id).Order(), map.Map.Pins.OfType<FieldPin>().Select(p => p.FieldId).Order());
        // The view model's map is the control placed in MapView.
        Assert.Same(map.Map, page.FindByName<ContentView>("MapView").Content);
        // With nothing selected, the map is centred on the device.
        Assert.Equal((PhoneDevice.Position.Latitude, PhoneDevice.Position.Longitude), Center(map));
        // Six tasks, none completed.
        Assert.Equal((6, 0), (map.Total, map.Completed));
    }

    [Fact]
    public async Task The_end_of_the_list_loads_the_next_50_nearest_and_a_search_finds_tasks_by_title()
    {
        var (app, page, map) = await OnTheMap(FarTasks);
        await using var _ = app;
        var list = page.FindByName<CollectionView>("TaskList");
        // Of the 61 tasks, only the nearest 50 are listed and pinned at first.
        Assert.Equal((50, 50), (map.Tasks.Count, map.Map.Pins.Count));

        // Simulates scrolling to the end of the list.
        await FieldApp.OnMain(list.SendRemainingItemsThresholdReached);
        // 6 seed + 55 far tasks = 61, so the next page held the remaining 11.
        await FieldApp.Until(() => map.Tasks.Count == 61);
        Assert.Equal(61, map.Map.Pins.Count);
        // The appended page keeps the whole list in distance order.
        Assert.Equal(map.Tasks.OrderBy(t => t.TaskModel.Distance), map.Tasks);
        Assert.Equal("Far 55", map.Tasks[^1].Name);

        var search = page.FindByName<SearchBar>("Search");
        await FieldApp.OnMain(() =>
        {
            // The lowercase text still matches NR-1001 to NR-1003, so the search ignores case.
            search.Text = "nr-100";
            search.OnSearchButtonPressed();
        });
        await FieldApp.Until(() => map.Tasks.Count == 3);
        // Each of the three results contains NR-100 in its name.
        Assert.All(map.Tasks, t => Assert.Contains("NR-100", t.Name));
    }

    [Fact]
    public async Task After_the_device_moves_the_list_holds_every_task_once_and_its_end_lists_none_again()
    {
        var (app, page, map) = await OnTheMap(FarTasks);
        await using var _ = app;
        var list = page.FindByName<CollectionView>("TaskList");

        var location = app.Get<LocationService>();
        // Restarted at one second so the move is noticed quickly.
        location.StopListening();
        location.StartListening(1);
        PhoneDevice.Position = new Location(52.2604, -113.7702); // at LS-2001
        // After the move, the reload lists all 61 tasks.
        await FieldApp.Until(() => map.Tasks.Count == 61);

        await FieldApp.OnMain(list.SendRemainingItemsThresholdReached);
        // Waits for the load-more run to end before counting.
        await FieldApp.Until(() => !map.LoadMoreCommand.IsRunning);
        // Reaching the end again adds nothing, and every id appears once.
        Assert.Equal(61, map.Tasks.Count);
        Assert.Equal(61, map.Tasks.Select(t => t.TaskModel.Id).Distinct().Count());
    }

    [Fact]
    public async Task A_selected_task_shows_its_details_moves_the_map_and_opens_by_its_buttons_and_a_tap_on_the_map_shows_the_list()
    {
        var (app, page, map) = await OnTheMap();
        await using var _ = app;
        var list = page.FindByName<CollectionView>("TaskList");
        var details = page.FindByName<VisualElement>("Details");
        var taskPage = app.Get<TaskDetailsPageViewModel>();

        // The second time, the row selected before is tapped again.
        foreach (var (id, button) in new[] { (InProgress, "ActionButton"), (InProgress, "ViewButton") })
        {
            // The row is looked up anew on each pass.
            var task = map.Tasks.Single(t => t.TaskModel.Id == id);
            await FieldApp.OnMain(() => list.SelectedItem = task);
            // Selecting a row swaps the list for the details panel.
            await FieldApp.Until(() => details.IsVisible && !list.IsVisible);
            Assert.Same(task, map.SelectedTask);
            // The map centres on the selected task.
            Assert.Equal((task.TaskModel.Latitude, task.TaskModel.Longitude), Center(map));

            // Kept so the task page's reload can be seen as a new execution view model.
            var loaded = taskPage.ExecutionViewModel;
            await FieldApp.Press(page.FindByName<Button>(button));
            // The page opens for the selected task's id.
            Assert.Equal(id, (await app.WaitForPage<TaskPage>()).TaskId);
            // The task page has loaded its task before the map is shown again.
            await FieldApp.Until(() => taskPage.ExecutionViewModel != loaded && !taskPage.ShowLoading);

            await app.Navigate(PageDirectory.Map);
            await app.WaitForPage<MapPage>();
            // A tap on the map away from the pins clears the selection and shows the list again.
            await FieldApp.OnMain(() => map.Map.SendMapClick(new Location(52.27, -113.81)));
            await FieldApp.Until(() => list.IsVisible && !details.IsVisible);
            Assert.Null(map.SelectedTask);
        }
    }

    [Fact]
    public async Task A_task_started_from_its_row_has_one_pin_where_the_device_is_when_the_map_is_shown_again()
    {
        var (app, page, map) = await OnTheMap();
        await using var _ = app;
        // Read live below to find the confirmation popup.
        var modals = app.Window.Page!.Navigation.ModalStack;

        // Visit has not been started, so ActionButton starts it through a confirmation.
        await FieldApp.OnMain(() => page.FindByName<CollectionView>("TaskList").SelectedItem = map.Tasks.Single(t => t.TaskModel.Id == Visit));
        await FieldApp.Press(page.FindByName<Button>("ActionButton"));
        var task = (TaskDetailsPageViewModel)(await app.WaitForPage<TaskPage>()).BindingContext;
        await FieldApp.Until(() => modals.LastOrDefault() is PopupPage { Popup: ConfirmationPopup });
        // Confirms the start through the button controller, as a tap would.
        await FieldApp.OnMain(() => ((IButtonController)((ConfirmationPopup)((PopupPage)modals[^1]).Popup).ConfirmButton).SendClicked());
        // Waits until the task shows as in progress and the server has received the start for its
        // execution.
        await FieldApp.Until(() => task.InProgress && app.StartSent(Visit, task.ExecutionItem.Id));
        // The back button returns to the map with the task still started.
        await FieldApp.OnMain(() => ((NavigationPage)app.Window.Page!).SendBackButtonPressed());
        await app.WaitForPage<MapPage>();

        // The start's updates (its status, then its position) each replace the task's pin.
        await FieldApp.Until(() => PinsOf(map, Visit).Any(p => p.Location.Latitude == PhoneDevice.Position.Latitude));
        // The pause lets any late update land; one pin remains, so each update replaced the pin
        // rather than adding one.
        await Task.Delay(300);
        Assert.Single(PinsOf(map, Visit));
    }

    [Fact]
    public async Task Sync_sends_the_waiting_work_showing_its_progress_and_offline_shows_the_offline_state()
    {
        var (app, page, map) = await OnTheMap();
        await using var _ = app;
        // Leaves Tag completed on the device with its execution waiting to be sent.
        await CompletedOffline(app, Tag);
        await FieldApp.Until(() => map.NeedsSync);
        var messages = new List<string>();
        // SyncMessage can change off the test thread, so the list is locked on each add and read.
        map.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(map.SyncMessage)) lock (messages) messages.Add(map.SyncMessage);
        };
        var sync = page.FindByName<Button>("SyncButton");

        await FieldApp.Press(sync);
        // Waits for the sync to end before checking the server.
        await FieldApp.Until(() => !map.IsSyncing);
        // The server now holds Tag as completed.
        Assert.Equal(TaskItemStatus.Completed, OnServer(app, Tag));
        Assert.False(map.NeedsSync);
        // The completed task is no longer the server's to give: the reset's list, pins and totals show it gone.
        await FieldApp.Until(() => (map.Tasks.Count, map.Map.Pins.Count, map.Total) == (5, 5, 5));
        // The progress message counts tasks and names the one being sent.
        lock (messages) Assert.Contains("Syncing 1 of 1 Tasks - NR-1002 - Tag Unit", messages);

        await PhoneDevice.TakeNetworkAway();
        Assert.True(map.IsOffline);
        // Kept by reference so a reload shows up as a new Map instance.
        var shown = map.Map;
        await FieldApp.Press(sync);
        // Offline, the sync still reloads the map, and lets the screen go off when it is done.
        await FieldApp.Until(() => !map.IsSyncing && map.Map != shown && !DeviceDisplay.KeepScreenOn);
        Assert.True(map.IsOffline);
    }

    [Fact]
    public async Task A_sync_ending_after_the_map_was_left_lets_the_screen_go_off_and_a_later_tap_syncs_again()
    {
        var (app, page, map) = await OnTheMap();
        await using var _ = app;
        var sync = page.FindByName<Button>("SyncButton");
        // Start time for SyncedSince, so only syncs after this moment count.
        var back = DateTimeOffset.Now;

        // The server answers only once the user has gone on to change the areas.
        using (app.HoldServer())
        {
            // The sync starts while the server is held, and the user then leaves the map for the
            // permissions page.
            await FieldApp.Press(sync);
            await FieldApp.Press(page.FindByName<Button>("SettingsButton"));
            await FieldApp.Press((await app.WaitForPage<SettingsPage>()).FindByName<Button>("PermissionsButton"));
            await app.WaitForPage<PermissionsPage>();
        }

        // After the hold is released, the sync finishes although the map is no longer shown, and
        // the screen may turn off.
        await FieldApp.Until(() => app.SyncedSince(back) && !map.IsSyncing && !DeviceDisplay.KeepScreenOn);
        // Saving the areas returns to the map.
        await app.SetPermissionsAsync();
        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => map.IsInitialized);
        back = DateTimeOffset.Now;
        // A new start time, so this check needs a second sync.
        await FieldApp.Press(sync);
        // The later tap syncs again, so the earlier sync left nothing that blocks another.
        await FieldApp.Until(() => app.SyncedSince(back) && !map.IsSyncing && !DeviceDisplay.KeepScreenOn);
    }

    [Fact]
    public async Task Scan_opens_the_QR_popup_and_a_known_tag_looks_its_inventory_item_up()
    {
        var (app, page, _) = await OnTheMap();
        await using var __ = app;
        var modals = app.Window.Page!.Navigation.ModalStack;
        // Scan opens the QR popup on the modal stack.
        await FieldApp.Press(page.FindByName<Button>("ScanButton"));
        await FieldApp.Until(() => modals.LastOrDefault() is PopupPage { Popup: QRCodePopup });
        // The camera view is found on the main thread, where the popup's visual tree lives.
        var camera = await PhoneDevice.MainThread.RunAsync(() => modals[^1].GetVisualTreeDescendants().OfType<CameraView>().Single());
        // With the inventory off the device, the lookup has to fetch it again.
        await BlobCache.LocalMachine.Invalidate(GetInventoryItems.CacheKey);

        // Simulates the camera detecting a tag's code inside the popup.
        await FieldApp.OnMain(() => Assert.True(camera.Detect("https://tag.pelrolia.example/fa000000-0000-0000-0000-000000000001")));

        // A handled code closes the popup.
        await FieldApp.Until(() => modals.Count == 0);
        // Polls until the lookup has written the inventory back to the cache.
        await FieldApp.Until(() => BlobCache.LocalMachine.GetAllKeys().Wait().Contains(GetInventoryItems.CacheKey));
        var inventory = await BlobCache.LocalMachine.GetObject<List<InventoryMapItem>>(GetInventoryItems.CacheKey);
        // The fetched inventory holds the scanned tag's item.
        Assert.Equal("NR-1001", inventory.Single(i => i.TagId == Guid.Parse("fa000000-0000-0000-0000-000000000001")).Identifier);
    }

    [Fact]
    public async Task A_task_changed_elsewhere_updates_its_row_pin_and_totals_and_the_device_moving_updates_the_distances()
    {
        var (app, _, map) = await OnTheMap();
        await using var __ = app;

        // Cancelled on the device, as the task page would record it.
        await SetStatus(app, Visit, TaskItemStatusEnum.Cancelled);
        // Waits until the cancelled task counts as completed and still has one pin.
        await FieldApp.Until(() => map.Completed == 1 && map.Map.Pins.OfType<FieldPin>().Count(p => p.FieldId == Visit) == 1);
        // A Cancelled status shows on the pin as CanNotComplete.
        Assert.Equal(TaskItemStatusEnum.CanNotComplete, map.Map.Pins.OfType<FieldPin>().Single(p => p.FieldId == Visit).ItemStatus);
        // The row shows the same status as a label.
        Assert.Equal("CAN NOT COMPLETE", map.Tasks.Single(t => t.TaskModel.Id == Visit).Status);
        // The total is unchanged, since the task remains in the list.
        Assert.Equal(6, map.Total);

        // The location service's own timer notices the move: restarted at one second rather than 30.
        var location = app.Get<LocationService>();
        location.StopListening();
        location.StartListening(1);
        PhoneDevice.Position = new Location(52.2604, -113.7702); // at LS-2001
        // After the move, the nearest task is listed first.
        await FieldApp.Until(() => map.Tasks.FirstOrDefault()?.TaskModel.Id == InProgress);
        // The device sits on that task's position, so its distance is zero.
        Assert.Equal("0 ft", map.Tasks[0].Distance);

        // Moved on again, its pin, made before the moves, shows the row listed now.
        PhoneDevice.Position = PhoneDevice.DefaultPosition;
        // Moving back puts InProgress after other rows.
        await FieldApp.Until(() => map.Tasks.FirstOrDefault()?.TaskModel.Id != InProgress);
        // The pin created before the moves.
        var pin = PinsOf(map, InProgress).Single();
        // Tapping the pin selects its task.
        await FieldApp.OnMain(() => pin.SendMarkerClick());
        await FieldApp.Until(() => map.SelectedTask?.TaskModel.Id == InProgress);
        // The selection's distance matches the row as listed now, not a copy from when the pin was
        // made.
        Assert.Equal(await PhoneDevice.MainThread.RunAsync(() => map.Tasks.Single(t => t.TaskModel.Id == InProgress).Distance), map.SelectedTask.Distance);
        // Not zero, so the distance has updated since the first move.
        Assert.NotEqual("0 ft", map.SelectedTask.Distance);
    }

    [Fact]
    public async Task Settings_opens_the_settings_page()
    {
        var (app, page, _) = await OnTheMap();
        await using var __ = app;

        // The map's settings button opens the settings page.
        await FieldApp.Press(page.FindByName<Button>("SettingsButton"));

        var settings = (SettingsViewModel)(await app.WaitForPage<SettingsPage>()).BindingContext;
        // Areas not null shows that the settings page has loaded its data.
        await FieldApp.Until(() => settings.Areas != null);
    }
}
