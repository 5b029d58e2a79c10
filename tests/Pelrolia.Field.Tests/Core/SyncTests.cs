/*
 * Tests how work done offline reaches the server and how the device cache is reset. SignedIn loads
 * the tasks and execution items onto the device. WorkOffline then starts, completes and moves
 * tasks in offline mode, and checks that the server counted no calls. The tests switch back online
 * and send SyncData, SyncAtLaunch or ResetCache. Execution items are written straight into
 * Akavache's LocalMachine cache under Task_Execution_ keys, while Task and Counts read the
 * server's store under its lock to see what arrived.
 */
using System.Reactive.Linq;
using Akavache;
using Newtonsoft.Json;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Inventory;
using Pelrolia.Field.Core.Logs;
using Pelrolia.Field.Core.Sync;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using Pelrolia.Field.Tests.Support;
using Xunit;

namespace Pelrolia.Field.Tests.Core;

[Collection(PhoneCollection.Name)]
public class SyncTests
{
    /// <summary>
    /// Jobs.Id("7", n) ids of tasks INS-0001, TAG-0002 and VIS-0006.
    /// </summary>
    private static readonly Guid Ins1 = new("70000000-0000-0000-0000-000000000001"), Tag2 = new("70000000-0000-0000-0000-000000000002"),
        Vis6 = new("70000000-0000-0000-0000-000000000006");

    /// <summary>A task's execution item saved on the device, as the task page saves it before it starts or completes.</summary>
    internal static async Task<TaskExecutionDirtyItem> Saved(CoreApp app, Guid taskId, bool ready)
    {
        // The execution item is sent through JSON to become a dirty item with the same fields.
        // StartDate and ReadyToCommit are then set on the copy.
        var item = await app.Mediator.Send(new GetExecutionItem.Request(taskId));
        var dirty = JsonConvert.DeserializeObject<TaskExecutionDirtyItem>(JsonConvert.SerializeObject(item));
        (dirty.StartDate, dirty.ReadyToCommit) = (DateTimeOffset.Now, ready);
        // A later save under the same id overwrites this entry, which is how the completed copy
        // replaces the started one.
        await BlobCache.LocalMachine.InsertObject($"Task_Execution_{dirty.Id}", dirty);
        return dirty;
    }

    /// <summary>
    /// The server's record of the task, read under the store's lock.
    /// </summary>
    internal static TaskState Task(CoreApp app, Guid id)
    {
        lock (app.Store.Gate) return app.Store.FindTask(id);
    }

    /// <summary>
    /// The server's per-call counters without tokensIssued, so only calls that carry work remain.
    /// An empty result means no such call was counted.
    /// </summary>
    internal static Dictionary<string, int> Counts(CoreApp app)
    {
        lock (app.Store.Gate) return app.Store.Counts.Where(c => c.Key != "tokensIssued").ToDictionary();
    }

    /// <summary>Signed in with the tasks and their execution items on the device, as the app has them before it loses the network.</summary>
    internal static async Task<CoreApp> SignedIn()
    {
        var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        await app.Mediator.Send(new GetTasks.Request());
        await app.Mediator.Send(new GetExecutionItems.Request());
        return app;
    }

    /// <summary>Offline work: INS-0001 started, TAG-0002 started and completed, VIS-0006 moved and its route redrawn.</summary>
    internal static async Task WorkOffline(CoreApp app)
    {
        // INS-0001 is only started, while TAG-0002 is started, saved again ready to commit, and
        // then completed.
        await app.Mediator.Send(new StartExecutionItem.Command(await Saved(app, Ins1, false)));
        await app.Mediator.Send(new StartExecutionItem.Command(await Saved(app, Tag2, false)));
        await Saved(app, Tag2, true);
        // The completion is sent by the execution id held in the server's task record.
        await app.Mediator.Send(new CompleteExecutionItem.Command(Task(app, Tag2).ExecutionId));
        await app.Mediator.Send(new SetTaskPosition.Command { TaskId = Vis6, Latitude = 52.1, Longitude = -113.1 });
        // The routes are cleared before one point is added, so after sync the server should hold
        // just that point.
        await app.Mediator.Send(new ClearTaskRoutes.Command(Vis6));
        await app.Mediator.Send(new AddTaskRoute.Command { TaskId = Vis6, Timestamp = DateTimeOffset.Now, Latitude = 52.2, Longitude = -113.2 });
        // Nothing reached the server while in offline mode.
        Assert.Empty(Counts(app));
    }

    internal static async Task<DateTimeOffset?> LastCache()
    {
        // Last_Cache holds the time of the last cache fill. A missing key throws
        // KeyNotFoundException, which becomes null.
        try { return await BlobCache.LocalMachine.GetObject<DateTimeOffset>("Last_Cache"); }
        catch (KeyNotFoundException) { return null; }
    }

    private static void RenameNr1001(CoreApp app, string name)
    {
        // The first inventory entry, which the helper's name takes to be NR-1001, is renamed on
        // the server only.
        lock (app.Store.Gate) app.Store.Data.Inventory[0].Identifier = name;
    }

    /// <summary>
    /// Whether the app's inventory list, as it answers now, shows an item with that identifier.
    /// </summary>
    private static async Task<bool> Shows(CoreApp app, string name) =>
        (await app.Mediator.Send(new GetInventoryItems.Request())).Any(i => i.Identifier == name);

    [Fact]
    public async Task SyncData_sends_what_was_done_offline_once()
    {
        await using var app = await SignedIn();
        var connectivity = app.Get<IConnectivityService>();
        // Offline mode is switched in the connectivity service, so ResetOfflineMode can end it
        // within the test.
        connectivity.SetToOfflineMode();
        await WorkOffline(app);

        connectivity.ResetOfflineMode();
        await app.Mediator.Send(new SyncData.Request());
        // The counts after the first sync are kept to compare with a second sync.
        var once = Counts(app);
        await app.Mediator.Send(new SyncData.Request());

        var here = PhoneDevice.Position;
        var started = Task(app, Ins1);
        // INS-0001 is in progress at the phone's position, and its single route point lies there
        // too.
        Assert.Equal((TaskItemStatus.StartProgress, here.Latitude, here.Longitude), (started.Status, started.Latitude, started.Longitude));
        Assert.Equal(here.Latitude, Assert.Single(started.Routes).Latitude);
        Assert.Equal(TaskItemStatus.Completed, Task(app, Tag2).Status);
        var visit = Task(app, Vis6);
        // VIS-0006 keeps the position set offline and only the route point added after clearing.
        Assert.Equal((52.1, 52.2), (visit.Latitude, Assert.Single(visit.Routes).Latitude));
        // Two starts were sent, for INS-0001 and TAG-0002.
        Assert.Equal(2, once["starts"]);
        Assert.Equal(once, Counts(app)); // nothing is sent twice
        // Only the item still in progress stays on the device.
        Assert.Equal(started.ExecutionId, Assert.Single(await BlobCache.LocalMachine.GetAllObjects<TaskExecutionDirtyItem>()).Id);
    }

    [Fact]
    public async Task A_route_point_the_server_failed_to_take_is_sent_again()
    {
        await using var app = await SignedIn();
        // The server answers its next call with 503, yet the route point must still arrive.
        lock (app.Store.Gate) app.Store.FailNext.Enqueue(503);

        await app.Mediator.Send(new AddTaskRoute.Command { TaskId = Vis6, Timestamp = DateTimeOffset.Now, Latitude = 52.2, Longitude = -113.2 });

        Assert.Equal(52.2, Assert.Single(Task(app, Vis6).Routes).Latitude);
    }

    [Fact]
    public async Task ResetCache_fetches_again_and_keeps_the_unsent_work()
    {
        await using var app = await SignedIn();
        await app.Mediator.Send(new GetInventoryItems.Request());
        app.Get<IConnectivityService>().SetToOfflineMode();
        await WorkOffline(app);
        app.Get<IConnectivityService>().ResetOfflineMode();
        RenameNr1001(app, "NR-1001-B");
        // Keys of unsent work are collected before the reset: execution items, the start-actions
        // list and offline- entries.
        var kept = (await BlobCache.LocalMachine.GetAllKeys()).Where(k => k.StartsWith("Task_Execution_") || k is "start-actions" || k.StartsWith("offline-")).ToList();

        await app.Mediator.Send(new ResetCache.Request());

        // The renamed item shows that the reset fetched the inventory again from the server.
        Assert.True(await Shows(app, "NR-1001-B"));
        Assert.Equal(6, kept.Count);
        // None of the unsent-work keys is lost by the reset.
        Assert.Empty(kept.Except(await BlobCache.LocalMachine.GetAllKeys()));
        // Last_Cache must have been written within the last minute. A missing value becomes
        // default and falls outside the range.
        Assert.InRange(await LastCache() ?? default, DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now);
    }

    [Fact]
    public async Task SyncAtLaunch_syncs_when_online_and_resets_a_cache_over_an_hour_old()
    {
        await using var app = await SignedIn();
        var connectivity = app.Get<IConnectivityService>();
        connectivity.SetToOfflineMode();
        await WorkOffline(app);
        // In offline mode SyncAtLaunch sends nothing and writes no Last_Cache.
        await app.Mediator.Send(new SyncAtLaunch.Command());
        Assert.Empty(Counts(app));
        Assert.Null(await LastCache());

        connectivity.ResetOfflineMode();
        await app.Mediator.Send(new SyncAtLaunch.Command());
        // Online, it syncs the offline work, completing TAG-0002, and records a cache time.
        Assert.Equal(TaskItemStatus.Completed, Task(app, Tag2).Status);
        Assert.NotNull(await LastCache());

        RenameNr1001(app, "NR-1001-B");
        // With a fresh Last_Cache, the launch keeps the cached inventory, so the rename stays
        // unseen.
        await app.Mediator.Send(new SyncAtLaunch.Command());
        Assert.False(await Shows(app, "NR-1001-B"));
        // A Last_Cache two hours old is over the hour, so the next launch resets the cache and the
        // rename appears.
        await BlobCache.LocalMachine.InsertObject("Last_Cache", DateTimeOffset.Now.AddHours(-2));
        await app.Mediator.Send(new SyncAtLaunch.Command());
        Assert.True(await Shows(app, "NR-1001-B"));
    }

    /// <summary>Where the app's log goes and UploadLogFile looks for it (the device points it into its app data folder).</summary>
    private static string LogFile() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "spark.app.log");

    [Fact]
    public async Task UploadLogFile_sends_the_log_and_UploadUnknownFiles_the_devices_files()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        var log = LogFile();
        // The log is written where UploadLogFile reads it.
        await File.WriteAllTextAsync(log, "a short log");

        await app.Mediator.Send(new UploadLogFile.Command(true));
        Assert.True(File.Exists(log)); // under 1 MB: left for a later upload
        // Without the argument, the log is sent and then removed from the device.
        await app.Mediator.Send(new UploadLogFile.Command());
        await app.Mediator.Send(new UploadUnknownFiles.Request());

        Assert.False(File.Exists(log));
        lock (app.Store.Gate)
        {
            // Exactly one upload is the log entry, and its stored bytes decode to the text
            // written.
            var entry = Assert.Single(app.Store.Uploads, u => u.Kind == "logEntry");
            Assert.Equal("a short log", System.Text.Encoding.UTF8.GetString(app.Store.Files[entry.Id].Bytes));
            // The files in the device's folders, among them the cache backup the log upload wrote.
            var files = Directory.GetDirectories(PhoneDevice.Folder).SelectMany(Directory.GetFiles).Select(Path.GetFileName).ToList();
            Assert.Contains(files, f => f.EndsWith(".json"));
            // The logFile uploads are compared by name with the files in the device folder's
            // subfolders, both ordered, so each of those files must be sent once.
            Assert.Equal(files.Order(), app.Store.Uploads.Where(u => u.Kind == "logFile").Select(u => u.FileName).Order());
        }
    }
}
