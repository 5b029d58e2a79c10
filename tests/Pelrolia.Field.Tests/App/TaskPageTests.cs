/*
 * Drives the task page as a technician would. From the map it opens a task by id, answers the
 * confirmation popups, and fills steps through their visible controls. It then checks the server's
 * task state, the status the device caches, and the work saved locally per execution item. Open,
 * Start, Popup and Answer form the shared path, and Start expects the start confirmation to
 * appear. Visual-tree reads run on the main thread through PhoneDevice.MainThread.RunAsync, and
 * server state is read under Store.Gate. Shown and Visible limit lookups to controls the user
 * could see, so a hidden control never takes a press.
 */
using System.Reactive.Linq;
using Akavache;
using BarcodeScanning;
using CommunityToolkit.Maui.Views;
using MediatR;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.ViewModels;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Common.Confirmation;
using Pelrolia.Field.Common.Controls.PelroliaSwitch;
using Pelrolia.Field.Common.Tasks.Actions.Check;
using Pelrolia.Field.Common.Tasks.Actions.Comment;
using Pelrolia.Field.Common.Tasks.Actions.Geolocate;
using Pelrolia.Field.Common.Tasks.Actions.Photo;
using Pelrolia.Field.Common.Tasks.Actions.Verify;
using Pelrolia.Field.Common.Tasks.ExecutionItem;
using Pelrolia.Field.Common.Tasks.ExecutionSection;
using Pelrolia.Field.Common.Tasks.ExecutionStep;
using Pelrolia.Field.Common.Tasks.Static;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Inventory;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using Pelrolia.Field.Tests.Support;
using SkiaSharp;
using Xunit;

namespace Pelrolia.Field.Tests.App;

/// <summary>The task page's jobs as a technician does them, opened from the map, against the server stand-in.</summary>
[Collection(PhoneCollection.Name)]
public class TaskPageTests
{
    /// <summary>
    /// These are task ids from the server's data. Server uses Single, so each must match exactly
    /// one task in Store.Data.Tasks.
    /// </summary>
    static readonly Guid Inspect = Guid.Parse("70000000-0000-0000-0000-000000000001");
    static readonly Guid Tag = Guid.Parse("70000000-0000-0000-0000-000000000002");
    static readonly Guid Assigned = Guid.Parse("70000000-0000-0000-0000-000000000003");
    static readonly Guid InProgress = Guid.Parse("70000000-0000-0000-0000-000000000004");
    static readonly Guid Visit = Guid.Parse("70000000-0000-0000-0000-000000000006");
    /// <summary>
    /// Id of the inventory item with identifier NR-1002, which is checked after Tag is completed.
    /// </summary>
    static readonly Guid Nr1002 = Guid.Parse("10000000-0000-0000-0000-000000000002");
    /// <summary>
    /// The anchor id under which an inventory item keeps its model value.
    /// </summary>
    static readonly Guid Model = Guid.Parse("ac000000-0000-0000-0000-000000000001");

    [Fact]
    public async Task An_outstanding_task_asks_to_start_cancelled_goes_back_confirmed_is_in_progress_here_and_on_the_server()
    {
        await using var app = await OnTheMap();

        await Open(app, Inspect);
        // Cancelling the start popup must go straight back to the map and leave the status on the
        // server unchanged.
        await Answer(await Popup(app), false);
        await app.WaitForPage<MapPage>();
        Assert.Equal(TaskItemStatus.Outstanding, Server(app, Inspect).Status);

        var page = await Start(app, Inspect);
        var vm = Vm(page);
        // The start sends the device's position. Waiting for that latitude on the server means the
        // start has been handled before the other fields are read.
        await FieldApp.Until(() => Server(app, Inspect).Latitude == PhoneDevice.Position.Latitude);
        Assert.Equal((TaskItemStatus.StartProgress, "tess.tech@field.example"), (Server(app, Inspect).Status, Server(app, Inspect).AssignedTo));
        // Exactly one route point is recorded, at the device's longitude.
        Assert.Equal(PhoneDevice.Position.Longitude, Server(app, Inspect).Routes.Single().Longitude);
        Assert.Equal(TaskItemStatus.StartProgress, await Cached(app, Inspect));
        Assert.Equal(["Arrival", "Inspection"], vm.ExecutionViewModel.Sections.Select(s => s.Name));
        // Section views are matched through their binding context, so only views of this task's
        // sections are counted.
        var sections = await Find<TaskSectionView>(page, v => vm.ExecutionViewModel.Sections.Contains(v.BindingContext));
        Assert.Equal(2, sections.Count);
        // Start pressed the first button of each section, and every section must now be expanded.
        Assert.All(vm.ExecutionViewModel.Sections, s => Assert.True(s.IsExpanded));
        Assert.Empty(app.Window.Page!.Navigation.ModalStack);
    }

    [Fact]
    public async Task Steps_are_answered_through_their_views_saved_as_they_go_and_kept_when_the_task_is_opened_again()
    {
        await using var app = await OnTheMap();
        var page = await Start(app, Visit);
        var vm = Vm(page);
        var steps = vm.ExecutionViewModel.Sections[0].Steps;
        var complete = await CompleteButton(page);
        // Complete stays disabled until the required steps are answered.
        Assert.False(complete.IsEnabled);

        // Sets the position that the Geolocate step will read; its latitude is then shown as the
        // text "52.2817".
        PhoneDevice.Position = new Microsoft.Maui.Devices.Sensors.Location(52.2817, -113.8046);
        await FieldApp.Press((await Shown<Button>(page, steps[0])).Single());                       // Geolocate
        await FieldApp.Until(() => ((GeolocateActionViewModel)steps[0].Item).Latitude == "52.2817");
        Assert.False(complete.IsEnabled);
        await FieldApp.Press((await Shown<Button>(page, steps[1])).Single(b => b.Text == "Unsafe")); // Check, its exception
        // Unsafe raises the step's exception, and the exception's label must appear.
        Assert.Single(await Shown<Label>(page, steps[1]), l => l.Text == "Unsafe site");
        await FieldApp.Press((await Shown<Button>(page, steps[1])).Single(b => b.Text == "Safe"));
        // Once Geolocate and Check are answered, Complete becomes enabled; Verify and Comment are
        // not needed for it.
        await FieldApp.Until(() => complete.IsEnabled);
        var number = (await Shown<Entry>(page, steps[2])).Single();                                 // Verify
        await FieldApp.OnMain(() => number.Text = "1042");
        var comment = (await Shown<Editor>(page, steps[3])).Single();                               // Comment
        await FieldApp.OnMain(() => comment.Text = "Gate left open");

        // Work in progress is saved in the local cache under this key, one entry per execution
        // item.
        var key = $"Task_Execution_{vm.ExecutionItem.Id}";
        // The test waits for the save of the last edit; after that, the earlier Verify value must
        // be in the same saved copy.
        await FieldApp.Until(() => Saved(key)?.Sections[0].Steps[3].ExecutionItem["comment"]?.ToString() == "Gate left open");
        Assert.Equal("1042", Saved(key).Sections[0].Steps[2].ExecutionItem["updatedValue"]?.ToString());

        // The navigation back button leaves the task without completing it.
        await FieldApp.OnMain(() => ((NavigationPage)app.Window.Page!).SendBackButtonPressed());
        await app.WaitForPage<MapPage>();
        page = await Open(app, Visit);
        // A different Steps list on vm shows that the task has been reloaded from the saved copy.
        // The answers read below come from that list.
        await FieldApp.Until(() => vm.ExecutionViewModel.Sections[0].Steps != steps && !vm.ShowLoading);
        steps = vm.ExecutionViewModel.Sections[0].Steps;
        Assert.Equal("52.2817", ((GeolocateActionViewModel)steps[0].Item).Latitude);
        Assert.True(((CheckActionViewModel)steps[1].Item).Answer);
        Assert.Equal("1042", ((VerifyActionViewModel)steps[2].Item).UpdatedValue);
        Assert.Equal("Gate left open", ((CommentActionViewModel)steps[3].Item).Comment);
        Assert.True(vm.CanComplete);
        Assert.Empty(app.Window.Page!.Navigation.ModalStack);
    }

    [Fact]
    public async Task Complete_after_the_confirmation_posts_the_answers_uploads_the_files_updates_the_target_and_the_map_and_opens_read_only_again()
    {
        await using var app = await OnTheMap();
        var map = app.Get<MapPageViewModel>();
        // The map's completed count is noted now, so the test can expect exactly one more at the
        // end.
        var completedBefore = map.Completed;
        var page = await Start(app, Tag);
        var steps = Vm(page).ExecutionViewModel.Sections[0].Steps;
        // A new tag id on every run; it is sent as the text of the scanned code.
        var tag = Guid.NewGuid();

        await FieldApp.Press((await Shown<Button>(page, steps[0])).Single());                       // AssignTag, through the QR popup
        var nav = app.Window.Page!.Navigation;
        // The tag step opens a popup holding a CameraView, and Detect feeds it the scanned code.
        await FieldApp.Until(() => nav.ModalStack.LastOrDefault() is PopupPage);
        var camera = (await Find<CameraView>(nav.ModalStack.Last())).Single();
        await FieldApp.OnMain(() => camera.Detect($"https://tag.pelrolia.example/tags/{tag}"));
        // An 800×600 JPEG is written at the path that the device's picker returns for the Photo
        // step.
        PhoneDevice.PickedFile = Path.Combine(PhoneDevice.Folder, "unit.jpg");                      // Photo, taken with the camera
        using (var bitmap = new SKBitmap(800, 600))
            await File.WriteAllBytesAsync(PhoneDevice.PickedFile, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 100).ToArray());
        await FieldApp.Press((await Shown<Button>(page, steps[1]))[0]);
        await FieldApp.Until(() => ((PhotoActionViewModel)steps[1].Item).Photo != null);
        // The file at the picked path now decodes at 400 pixels wide, half the 800 that was
        // written.
        Assert.Equal(400, SKBitmap.Decode(PhoneDevice.PickedFile).Width);
        var model = (await Shown<Picker>(page, steps[2])).Single();                                 // Verify, the model changed
        await FieldApp.OnMain(() => model.SelectedItem = "Heater 400");
        // A small file with a PDF header for the File step; its stored content type is checked
        // below as application/pdf.
        PhoneDevice.PickedFile = Path.Combine(PhoneDevice.Folder, "plan.pdf");                      // File
        await File.WriteAllTextAsync(PhoneDevice.PickedFile, "%PDF-1.4");
        await FieldApp.Press((await Shown<Button>(page, steps[3])).Single());
        var complete = await CompleteButton(page);
        // After a pause, Complete is still off, because the Inventory step remains to be filled.
        await Task.Delay(300);
        Assert.False(complete.IsEnabled);
        var entries = await Shown<Entry>(page, steps[4]);                                           // Inventory: identifier, serial, area, division
        // entries[0] is the identifier and entries[1] the serial; after that, every visible picker
        // in the step takes its first item.
        await FieldApp.OnMain(() => (entries[0].Text, entries[1].Text) = ("NR-1002", "SN-20-0099"));
        foreach (var choice in await Shown<Picker>(page, steps[4]))
            await FieldApp.OnMain(() => choice.SelectedIndex = 0);
        await FieldApp.Until(() => complete.IsEnabled);

        await FieldApp.Press(complete);
        await Answer(await Popup(app), true);

        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => Server(app, Tag).Status == TaskItemStatus.Completed);
        // Uploaded files are named from the execution item's id, an underscore and the picked
        // file's name.
        var (photo, plan) = ($"{Vm(page).ExecutionItem.Id}_unit.jpg", $"{Vm(page).ExecutionItem.Id}_plan.pdf");
        // The files upload after the completion, and isUploadComplete in the stored execution
        // becomes true once they are in.
        await FieldApp.Until(() => (bool)Server(app, Tag).Execution["isUploadComplete"]);
        lock (app.Store.Gate)
        {
            // The server's inventory item now carries the scanned tag and the changed model
            // anchor.
            var unit = app.Store.Data.Inventory.Single(i => i.Identifier == "NR-1002");
            Assert.Equal((tag, "Heater 400"), (unit.TagId, unit.Anchors[Model]));
            // Steps 1 and 3 of the sent answers refer to their uploads by file id, and the store
            // holds each file with its content type.
            var sent = Server(app, Tag).Execution["sections"]![0]!["steps"]!;
            Assert.Equal((photo, "image/jpeg"), (sent[1]!["executionItem"]!["fileId"]!.ToString(), app.Store.Files[photo].ContentType));
            Assert.Equal((plan, "application/pdf"), (sent[3]!["executionItem"]!["fileId"]!.ToString(), app.Store.Files[plan].ContentType));
            Assert.Equal("NR-1002", sent[4]!["executionItem"]!["identifier"]!.ToString());
        }
        var mediator = app.Get<IMediator>();
        // The device's own inventory data has changed too: the model anchor reads Heater 400, and
        // looking the item up by its tag finds NR-1002.
        Assert.Equal("Heater 400", (await mediator.Send(new GetInventoryItem.Request(Nr1002))).Anchors!.Single(a => a.AnchorId == Model).Value);
        Assert.Equal(Nr1002, (await mediator.Send(new FindInventoryItem.Request(tag))).Id);
        // The map's list is changed on the main thread (the device's moves rebuild it): read it there.
        await FieldApp.Until(() => PhoneDevice.MainThread.RunAsync(() => map.Tasks.FirstOrDefault(t => t.TaskModel.Id == Tag)?.Status).Result == "COMPLETED");
        await FieldApp.Until(() => map.Completed == completedBefore + 1);
        Assert.Equal(TaskItemStatus.Completed, await Cached(app, Tag));
        // The local copy goes once the uploads that follow the completion are done.
        await FieldApp.Until(() => Saved($"Task_Execution_{Vm(page).ExecutionItem.Id}") == null);

        // Opening the completed task again must show the read-only view and no editable controls.
        page = await Open(app, Tag);
        await FieldApp.Until(() => Vm(page).IsComplete && !Vm(page).ShowLoading);
        var view = (await Find<StaticTaskExecutionView>(page)).Single();
        Assert.True(Visible(view));
        Assert.Equal(Tag, view.ExecutionItem.TaskId);
        // The view's only grid with a gesture recognizer is tapped, and the original value, the
        // updated value and the file name then appear.
        await Tap((await Find<Grid>(view, g => g.GestureRecognizers.Any())).Single());
        Assert.Single(await Find<Label>(view, l => l.Text == "Original Value: Heater 200"));
        Assert.Single(await Find<Label>(view, l => l.Text == "Updated Value: Heater 400"));
        Assert.Single(await Find<Label>(view, l => l.Text == "plan.pdf"));
        Assert.Empty(nav.ModalStack);
        // No visible button or entry is left on the page, because a completed task is read only.
        Assert.Empty((await Find<Button>(page)).Where(Visible));
        Assert.Empty((await Find<Entry>(page)).Where(Visible));
    }

    [Fact]
    public async Task Complete_offline_waits_on_the_device_and_the_next_sync_sends_it()
    {
        await using var app = await OnTheMap();
        var page = await Start(app, Visit);
        var steps = Vm(page).ExecutionViewModel.Sections[0].Steps;
        await FieldApp.Press((await Shown<Button>(page, steps[0])).Single());
        await FieldApp.Press((await Shown<Button>(page, steps[1])).Single(b => b.Text == "Safe"));
        var complete = await CompleteButton(page);
        await FieldApp.Until(() => complete.IsEnabled);
        // The network goes away only after Complete is enabled, so the completion itself happens
        // offline.
        await PhoneDevice.TakeNetworkAway();

        await FieldApp.Press(complete);
        await Answer(await Popup(app), true);

        await app.WaitForPage<MapPage>();
        var key = $"Task_Execution_{Vm(page).ExecutionItem.Id}";
        // Offline, the completion is kept in the saved copy with status Completed instead of being
        // posted.
        await FieldApp.Until(() => Saved(key)?.CurrentTaskStatus == Field.Core.Tasks.Views.TaskItemStatusEnum.Completed);
        await Task.Delay(300);
        // After a pause, the server still has the task in progress.
        Assert.Equal(TaskItemStatus.StartProgress, Server(app, Visit).Status);
        FieldApp.ADayGoesBy();
        var back = DateTimeOffset.Now;

        // Getting the network back starts the sync that sends the pending completion.
        await PhoneDevice.GiveNetworkBack();

        await FieldApp.Until(() => Server(app, Visit).Status == TaskItemStatus.Completed);
        // The Check answer, Safe, reached the server as true.
        lock (app.Store.Gate) Assert.True((bool)Server(app, Visit).Execution["sections"]![0]!["steps"]![1]!["executionItem"]!["answer"]!);
        await FieldApp.Until(() => Saved(key) == null);
        await FieldApp.Until(() => app.SyncedSince(back));
    }

    [Fact]
    public async Task Cannot_complete_with_a_reason_and_release_are_sent_after_the_confirmation_and_go_back_to_the_map()
    {
        await using var app = await OnTheMap();

        var page = await Open(app, InProgress);
        // This task is already in progress, so no start popup appears and the modal stack stays
        // empty.
        await FieldApp.Until(() => Vm(page).InProgress && !Vm(page).ShowLoading);
        Assert.Empty(app.Window.Page!.Navigation.ModalStack);
        var toggle = (await Find<PelroliaSwitch>(page)).Single();
        // Turning the toggle on switches the page to the cannot-complete form: the reason editor
        // shows, while Complete and the step list are hidden.
        await FieldApp.OnMain(() => ((ISwitch)toggle).IsOn = true);
        var reason = (await Find<Editor>(page, e => e.Placeholder == "I could not complete this task because")).Single();
        Assert.True(Visible(reason));
        Assert.False(Visible(await CompleteButton(page)));
        Assert.False(Visible((await Find<TaskExecutionView>(page)).Single()));
        await FieldApp.OnMain(() => reason.Text = "The gate is locked");
        // Of the buttons with this text only one may be visible, and that one is pressed.
        await FieldApp.Press((await Find<Button>(page, b => b.Text == "Can Not Complete")).Single(Visible));
        await Answer(await Popup(app), true);

        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => Server(app, InProgress).Status == TaskItemStatus.CanNotComplete);
        Assert.Equal("The gate is locked", Server(app, InProgress).Reason);
        Assert.Equal(TaskItemStatus.CanNotComplete, await Cached(app, InProgress));

        page = await Start(app, Assigned);
        var key = $"Task_Execution_{Vm(page).ExecutionItem.Id}";
        // Starting a task saves a local copy straight away.
        Assert.NotNull(Saved(key));
        // The task is in progress on the server with a single route point.
        await FieldApp.Until(() => Server(app, Assigned).Status == TaskItemStatus.StartProgress && Server(app, Assigned).Routes.Count == 1);
        await FieldApp.Press((await Find<Button>(page, b => b.Text == "Release")).Single());
        await Answer(await Popup(app), true);

        await app.WaitForPage<MapPage>();
        // Release returns the task to Outstanding, clears AssignedTo and removes the local copy.
        await FieldApp.Until(() => Server(app, Assigned).Status == TaskItemStatus.Outstanding);
        Assert.Null(Server(app, Assigned).AssignedTo);
        Assert.Equal(TaskItemStatus.Outstanding, await Cached(app, Assigned));
        await FieldApp.Until(() => Saved(key) == null);
    }

    [Fact]
    public async Task An_error_while_loading_shows_the_error_popup_and_returns_to_the_map()
    {
        await using var app = await OnTheMap();
        // Dropping the cached execution items makes opening the task go to the server.
        await BlobCache.LocalMachine.Invalidate("execution-items");
        // The next request the server handles is answered with 404.
        lock (app.Store.Gate) app.Store.FailNext.Enqueue(404);

        await Open(app, InProgress);

        var popup = await Popup(app);
        Assert.Equal("Unexpected Error", ((ConfirmationPopupViewModel)popup.BindingContext).Header);
        // The error popup can only be dismissed, because its Confirm button is hidden.
        Assert.False(popup.ConfirmButton.IsVisible);
        await Answer(popup, false);
        await app.WaitForPage<MapPage>();
        // After a pause the popup must not come back.
        await Task.Delay(300);
        Assert.Empty(app.Window.Page!.Navigation.ModalStack);
    }

    // ---------------------------------------------------------------- helpers

    /// <summary>Signed in, the cache filled from the server, the map shown.</summary>
    static Task<FieldApp> OnTheMap() => FieldApp.OnTheMapAsync();

    /// <summary>As the map's View and Start Progress do.</summary>
    static async Task<TaskPage> Open(FieldApp app, Guid id)
    {
        // Passes the task id as the navigation argument, the way the map does.
        await app.Navigate(PageDirectory.TaskDetails, id);
        return await app.WaitForPage<TaskPage>();
    }

    /// <summary>Opened, the start confirmed and sent, each section expanded with its button.</summary>
    static async Task<TaskPage> Start(FieldApp app, Guid id)
    {
        var page = await Open(app, id);
        // Confirms the start popup that opening a task not yet started shows.
        await Answer(await Popup(app), true);
        await FieldApp.Until(() => Vm(page).InProgress);
        // StartSent reports whether the server has received the start for this task and execution
        // item.
        await FieldApp.Until(() => app.StartSent(id, Vm(page).ExecutionItem.Id));
        foreach (var section in await Find<TaskSectionView>(page, v => Vm(page).ExecutionViewModel.Sections.Contains(v.BindingContext)))
            await FieldApp.Press((await Find<Button>(section))[0]);
        return page;
    }

    static TaskDetailsPageViewModel Vm(Page page) => (TaskDetailsPageViewModel)page.BindingContext;

    /// <summary>
    /// Waits until the topmost modal is a PopupPage carrying a ConfirmationPopup, then returns that
    /// popup.
    /// </summary>
    static async Task<ConfirmationPopup> Popup(FieldApp app)
    {
        var nav = app.Window.Page!.Navigation;
        await FieldApp.Until(() => nav.ModalStack.LastOrDefault() is PopupPage { Popup: ConfirmationPopup });
        return (ConfirmationPopup)((PopupPage)nav.ModalStack.Last()).Popup;
    }

    /// <summary>
    /// Raises the click through IButtonController on the main thread, as a tap would; confirm picks
    /// Confirm, otherwise Cancel.
    /// </summary>
    static Task Answer(ConfirmationPopup popup, bool confirm) =>
        FieldApp.OnMain(() => ((IButtonController)(confirm ? popup.ConfirmButton : popup.CancelButton)).SendClicked());

    /// <summary>A finger's tap on a view that listens for one.</summary>
    static Task Tap(View view) => FieldApp.OnMain(() => CommonApp.Tap(view));

    /// <summary>
    /// Single throws if no button, or more than one, reads Complete.
    /// </summary>
    static async Task<Button> CompleteButton(Page page) => (await Find<Button>(page, b => b.Text == "Complete")).Single();

    /// <summary>
    /// Lists every descendant of type T in the visual tree; when no filter is given, all of them
    /// are kept.
    /// </summary>
    static Task<List<T>> Find<T>(Element root, Func<T, bool> where = null) =>
        PhoneDevice.MainThread.RunAsync(() => root.GetVisualTreeDescendants().OfType<T>().Where(where ?? (_ => true)).ToList());

    /// <summary>The views of the step the user can see.</summary>
    static Task<List<T>> Shown<T>(Page page, TaskExecutionStepViewModel step) where T : VisualElement =>
        PhoneDevice.MainThread.RunAsync(() => page.GetVisualTreeDescendants().OfType<TaskExecutionStepView>().Single(v => v.BindingContext == step)
            .GetVisualTreeDescendants().OfType<T>().Where(Visible).ToList());

    /// <summary>Whether the element and every element holding it are visible.</summary>
    static bool Visible(Element element) => element is null || (element is not VisualElement { IsVisible: false } && Visible(element.Parent));

    /// <summary>
    /// Single requires exactly one task with this id in the server's data.
    /// </summary>
    static TaskState Server(FieldApp app, Guid id)
    {
        lock (app.Store.Gate) return app.Store.Data.Tasks.Single(t => t.Id == id);
    }

    /// <summary>The task as the device holds it.</summary>
    static async Task<TaskItemStatus> Cached(FieldApp app, Guid id) =>
        (TaskItemStatus)(int)(await app.Get<IMediator>().Send(new Field.Core.Tasks.FieldTasks.GetTask.Request(id))).Status;

    /// <summary>The work saved on the device for an execution item, if any.</summary>
    static TaskExecutionDirtyItem Saved(string key) => FieldApp.Cached<TaskExecutionDirtyItem>(key);
}
