/*
 * Tests field tasks from listing to completion, with private helpers replaying the steps the app's
 * task pages take. Start fetches a task, then gets and initializes its execution item. It saves a
 * dirty copy under the item's Task_Execution_ key, sends StartExecutionItem and updates the task
 * cache. StartAdhoc first builds an adhoc task and its execution item from a template for a
 * location target, then calls Start. The tests compare the prepared steps, the device cache and
 * the server's task record, and set PhoneDevice.Position beforehand, so the position sent can be
 * checked.
 */
using System.Reactive.Linq;
using Akavache;
using Microsoft.Maui.Devices.Sensors;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Execution.Actions;
using Pelrolia.Field.Core.Execution.Content;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Core.Tasks.Generation;
using Pelrolia.Field.Core.Tasks.Views;
using Pelrolia.Field.Core.Templates;
using Pelrolia.Field.Device;
using TaskItemStatus = Pelrolia.Field.Server.TaskItemStatus;
using Pelrolia.Field.Tests.Support;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Xunit;
using TaskState = Pelrolia.Field.Server.TaskState;

namespace Pelrolia.Field.Tests.Core;

[Collection(PhoneCollection.Name)]
public class TaskTests
{
    private static readonly Guid Inspection = Jobs.Id("7", 1); // INS-0001, Outstanding, on NR-1001
    /// <summary>
    /// Set on the phone before a start, so the start's position and route point can be checked
    /// against it.
    /// </summary>
    private static readonly Location Here = new(52.2790, -113.8070);

    [Fact]
    public async Task GetTasks_lists_the_open_tasks_of_the_access_groups_and_GetTask_one_with_its_distance()
    {
        await using var app = await Jobs.SignedIn();
        var tasks = await app.Mediator.Send(new GetTasks.Request { Reset = true });
        // Six open tasks must come back in the server's order.
        Assert.Equal(new[] { "INS-0001", "TAG-0002", "INS-0003", "INS-0004", "INS-0005", "VIS-0006" }, tasks.Select(t => t.Identifier));

        // As the map page does: the device's position, then the distances of the cached tasks.
        var locations = app.Get<LocationService>();
        // The position is fetched before UpdateTaskDistances measures the cached tasks from it.
        await locations.GetLocation();
        await locations.UpdateTaskDistances();

        var task = await app.Mediator.Send(new GetTask.Request(Inspection));
        // The distance is in miles from the phone to the task and must match to six decimals.
        Assert.Equal(Location.CalculateDistance(PhoneDevice.Position, new Location(task.Latitude, task.Longitude), DistanceUnits.Miles), task.Distance, 6);
        Assert.NotNull(task.PrettyDistance);

        // Offline, a reset answers the tasks the device holds.
        await PhoneDevice.TakeNetworkAway();
        // Offline, Reset still answers the six tasks held on the device.
        Assert.Equal(6, (await app.Mediator.Send(new GetTasks.Request { Reset = true })).Count);
    }

    [Fact]
    public async Task StartExecutionItem_starts_the_task_on_the_server_with_route_and_position()
    {
        await using var app = await Jobs.SignedIn();
        PhoneDevice.Position = Here;
        var (_, item, started) = await Start(app, Inspection);

        var verify = item.Sections[1].Steps[0].ExecutionItem; // prepared with the anchor and the item's value
        // The prepared step carries the anchor name, the item's current value and three choices.
        Assert.Equal(("Model", "Heater 400", 3), ((string)verify["name"], (string)verify["currentValue"], verify["choices"].Count()));

        var server = OnServer(app, Inspection);
        // The server has the task in progress and assigned to the signed-in technician.
        Assert.Equal((TaskItemStatus.StartProgress, "tess.tech@field.example"), (server.Status, server.AssignedTo));
        Assert.Equal((Here.Latitude, Here.Longitude), (server.Latitude, server.Longitude));
        var route = Assert.Single(server.Routes);
        // The single route point carries the start time and the phone's position.
        Assert.Equal((started, Here.Latitude, Here.Longitude), (route.Timestamp, route.Latitude, route.Longitude));
        // The start-actions list is empty, so no start is left waiting to be sent.
        Assert.Empty(await BlobCache.LocalMachine.GetObject<List<Guid>>("start-actions"));
        // The dirty copy on the device records the StartProgress status.
        Assert.Equal(TaskItemStatusEnum.StartProgress, (await Cached(item.Id)).CurrentTaskStatus);
    }

    [Fact]
    public async Task A_task_whose_anchors_were_deleted_starts_with_its_steps_still_on_them()
    {
        await using var app = await Jobs.SignedIn();
        Guid tagUnit = Jobs.Id("7", 2), model = Jobs.Id("ac", 1), serial = Jobs.Id("ac", 2); // TAG-0002: Verify the Model, Inventory asks the Serial Number
        app.On(s => s.Data.Anchors.RemoveAll(a => a.Id == model || a.Id == serial)); // deleted in the back office

        var (_, item, _) = await Start(app, tagUnit);

        var steps = item.Sections[0].Steps;
        // The steps still hold the deleted anchors' ids: step 2 as anchorId, and step 4 in its
        // anchors list.
        Assert.Equal((model, serial), ((Guid)steps[2].ExecutionItem["anchorId"], (Guid)steps[4].ExecutionItem["anchors"][0]["id"]));
        // The start still reaches the server.
        Assert.Equal(TaskItemStatus.StartProgress, OnServer(app, tagUnit).Status);
    }

    [Fact]
    public async Task PopulateRejectedTasks_downloads_a_missing_photo_and_the_task_opens_with_it()
    {
        await using var app = await Jobs.SignedIn();
        var rejected = Jobs.Id("7", 5); // INS-0005: its photo is on the server only

        // Fetches onto the device the photos that rejected tasks need.
        await app.Mediator.Send(new PopulateRejectedTasks.Command());

        var item = await app.Mediator.Send(new GetExecutionItem.Request(rejected));
        // Step 2 of section 1 is the photo step. Its device file must hold the server's bytes for
        // its FileId.
        var photo = item.Sections[1].Steps[2].ExecutionItem.ToObject<InitiatedPhotoActionExecution>();
        Assert.Equal(app.On(s => s.Files[photo.FileId].Bytes), await File.ReadAllBytesAsync(photo.FilePath));
    }

    [Fact]
    public async Task An_adhoc_task_is_built_from_a_template_started_on_the_device_and_created_on_the_server_at_completion()
    {
        await using var app = await Launched();
        var templates = await app.Mediator.Send(new GetAdhocTemplates.Request());
        Assert.Equal(new[] { "Site Visit", "New Unit" }, templates.Select(t => t.Name));
        PhoneDevice.Position = Here;

        var (task, item, started) = await StartAdhoc(app, templates[1]);
        // The title joins Adhoc, the target's identifier and the template's name.
        Assert.Equal("Adhoc - Ridge Yard - New Unit", task.Title);
        var unit = item.Sections[0].Steps[0].ExecutionItem; // the inventory step is offered the company's divisions, areas and anchors
        // The step offers two divisions and four areas, and its second anchor is Serial Number.
        Assert.Equal((2, 4, "Serial Number"), (unit["divisions"].Count(), unit["areas"].Count(), (string)unit["anchors"][1]["name"]));
        Assert.Null(OnServer(app, task.Id)); // an adhoc start stays on the device

        await Save(item, started, ready: true);
        // Only at completion is the task sent to the server. It arrives as adhoc, completed and
        // tied to this execution item.
        await app.Mediator.Send(new CompleteExecutionItem.Command(item.Id));

        var server = OnServer(app, task.Id);
        Assert.Equal((true, TaskItemStatus.Completed, item.Id), (server.IsAdhocTask, server.Status, server.ExecutionId));
        // The position recorded for the task is the phone's position at the start.
        Assert.Equal((Here.Latitude, Here.Longitude), (server.Latitude, server.Longitude));
        Assert.NotEmpty(server.Routes);
    }

    [Fact]
    public async Task A_released_adhoc_task_leaves_the_device_and_one_that_can_not_be_completed_is_created_on_the_server()
    {
        await using var app = await Launched();
        var template = (await app.Mediator.Send(new GetAdhocTemplates.Request()))[0];

        var (released, item, started) = await StartAdhoc(app, template);
        await Save(item, started, ready: true);
        // Releasing removes the adhoc task from the device's list, and the server never had it.
        await app.Mediator.Send(new ReleaseExecutionItem.Command(item.Id));
        Assert.DoesNotContain(await app.Mediator.Send(new GetTasks.Request()), t => t.Id == released.Id);
        Assert.Null(OnServer(app, released.Id));

        var (stopped, other, otherStarted) = await StartAdhoc(app, template);
        await Save(other, otherStarted, ready: true);
        // CanNotComplete with a reason creates the task on the server with that status and reason.
        await app.Mediator.Send(new CanNotCompleteExecutionItem.Command { Id = other.Id, Reason = "Site flooded" });
        var server = OnServer(app, stopped.Id);
        Assert.Equal((true, TaskItemStatus.CanNotComplete, "Site flooded"), (server.IsAdhocTask, server.Status, server.Reason));
    }

    // ---- the app's steps, as TaskDetailsPageViewModel and TaskExecutionViewModel take them

    /// <summary>Signed in, with the cache filled as at launch.</summary>
    private static async Task<CoreApp> Launched()
    {
        var app = await Jobs.SignedIn();
        await app.Mediator.Send(new ResetCache.Request());
        return app;
    }

    /// <summary>An adhoc task on Ridge Yard built from the template with its execution item, then started.</summary>
    private static async Task<(TaskMapItem Task, TaskExecutionItem Item, DateTimeOffset Started)> StartAdhoc(CoreApp app, TaskTemplate template)
    {
        // The Ridge Yard location, open to the access group of area Id("a", 1), with no anchors.
        var target = new TaskTargetDetails
        {
            Id = Jobs.Id("b", 1), Type = TaskTargetEnum.Location, Identifier = "Ridge Yard",
            Access = new List<string> { Jobs.Id("a", 1).ToString() }, Anchors = new List<AnchorDetailItem>(),
        };
        // BuildAdhocTask makes the task from the template. BuildExecutionTask then makes its
        // execution item under a new id, linked by TaskId, which is how Start finds it.
        var task = await app.Mediator.Send(new BuildAdhocTask.Command { TemplateId = template.Id, Target = target });
        await app.Mediator.Send(new BuildExecutionTask.Command { Id = Guid.NewGuid(), Target = target, TaskId = task.Id, TemplateId = template.Id });
        return await Start(app, task.Id);
    }

    /// <summary>StartProgressAsync: the task, its execution item prepared, saved as started, the start sent.</summary>
    private static async Task<(TaskMapItem Task, TaskExecutionItem Item, DateTimeOffset Started)> Start(CoreApp app, Guid taskId)
    {
        var task = await app.Mediator.Send(new GetTask.Request(taskId));
        // The status is changed on the local copy that UpdateTaskCache stores at the end.
        task.Status = TaskItemStatusEnum.InProgress;
        var item = await app.Mediator.Send(new GetExecutionItem.Request(task.Id));
        // The task id and identifier are copied onto the item before InitializeExecutionItem
        // prepares its steps. The answer replaces the local item.
        item.TaskId = task.Id;
        item.TaskIdentifier = task.Identifier;
        item = await app.Mediator.Send(new InitializeExecutionItem.Request(item));

        // The start time is taken once and used for both the saved copy and the returned value, so
        // callers can match it with the route point.
        var started = DateTimeOffset.Now;
        await app.Mediator.Send(new StartExecutionItem.Command(await Save(item, started, ready: false)));
        await app.Mediator.Send(new UpdateTaskCache.Request(task));
        return (task, item, started);
    }

    /// <summary>TaskExecutionViewModel.Save: a dirty copy of the item, stored under its key.</summary>
    private static async Task<TaskExecutionDirtyItem> Save(TaskExecutionItem item, DateTimeOffset started, bool ready)
    {
        // Only these fields are copied. DateCompleted is stamped with the current time on every
        // save, whether or not the item is ready.
        var dirty = new TaskExecutionDirtyItem
        {
            Id = item.Id, TaskId = item.TaskId, TaskIdentifier = item.TaskIdentifier, TaskTemplateId = item.TaskTemplateId,
            TaskTemplateName = item.TaskTemplateName, TaskTarget = item.TaskTarget, DateCompleted = DateTimeOffset.Now,
            StartDate = started, DateUpdated = item.DateUpdated, ReadyToCommit = ready, Sections = item.Sections,
            IsTechnicianAdhoc = item.IsTechnicianAdhoc,
        };
        await BlobCache.LocalMachine.InsertObject($"Task_Execution_{dirty.Id}", dirty);
        return dirty;
    }

    /// <summary>
    /// Reads the device's dirty copy of an execution item. A missing key throws.
    /// </summary>
    private static async Task<TaskExecutionDirtyItem> Cached(Guid id) =>
        await BlobCache.LocalMachine.GetObject<TaskExecutionDirtyItem>($"Task_Execution_{id}");

    /// <summary>
    /// Answers null when the server has no task with that id, which the adhoc tests use to show a
    /// task stayed on the device.
    /// </summary>
    private static TaskState OnServer(CoreApp app, Guid id) => app.On(s => s.Data.Tasks.FirstOrDefault(t => t.Id == id));
}
