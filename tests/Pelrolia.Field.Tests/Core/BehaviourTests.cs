/*
 * Tests of the core services against a CoreApp with a fake phone device and an in-memory server
 * store. They cover the phone's position and task distances, nearest-first map suggestions, the
 * connectivity modes and their persistence in Preferences, and the mediator's caching, retry and
 * 401 behaviour. Each test starts its own app with await using, so that app is disposed when the
 * test ends. Server data is changed under app.Store.Gate, the same lock other code of the store is
 * expected to take. Network changes go through the static PhoneDevice.
 */
using System.Diagnostics;
using System.Net;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Inventory;
using Pelrolia.Field.Core.Inventory.Map;
using Pelrolia.Field.Core.Locations.Map;
using Pelrolia.Field.Core.Profile;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using Pelrolia.Field.Tests.Support;
using Refit;
using Xunit;

namespace Pelrolia.Field.Tests.Core;

/// <summary>
/// These tests change the static PhoneDevice and global Preferences, so xUnit must not run them in
/// parallel with the rest of the collection.
/// </summary>
[Collection(PhoneCollection.Name)]
public class BehaviourTests
{
    /// <summary>
    /// Id of the inventory unit whose comments the retry tests fetch.
    /// </summary>
    private static readonly Guid Nr1001 = new("10000000-0000-0000-0000-000000000001");

    [Fact]
    public async Task LocationService_gives_the_phones_position_and_task_distances_from_it()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        // Tasks are loaded once before distances are updated, then fetched again to read the
        // distances.
        await app.Mediator.Send(new GetTasks.Request());
        PhoneDevice.Position = new Microsoft.Maui.Devices.Sensors.Location(52.2815, -113.805); // at NR-1001

        var here = await app.Mediator.Send(new CurrentLocation.Request());
        await app.Get<LocationService>().UpdateTaskDistances();
        var tasks = (await app.Mediator.Send(new GetTasks.Request())).ToDictionary(t => t.Identifier);

        Assert.Equal((52.2815, -113.805), (here.Latitude, here.Longitude));
        // A task at the phone's own position shows 0 ft. INS-0004 lies 2 to 2.2 miles away and is
        // shown rounded as "2 mi".
        Assert.Equal("0 ft", tasks["INS-0001"].PrettyDistance);
        Assert.Equal("2 mi", tasks["INS-0004"].PrettyDistance);
        Assert.InRange(tasks["INS-0004"].Distance, 2, 2.2);
    }

    [Fact]
    public async Task Map_suggestions_built_by_a_search_are_measured_from_the_phone_and_leave_out_a_place_without_a_marker()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        // Emptying the features of the LSD location's spatial data leaves it with no marker, so
        // the suggestions must leave it out.
        lock (app.Store.Gate) app.Store.Data.Locations.Single(l => l.LocationType == "LSD").SpatialData["features"] = new JArray();

        var nearest = await app.Mediator.Send(new SearchSuggestedInventoryItems.Request("nr-") { Take = 2 });
        var places = await app.Mediator.Send(new SearchSuggestedLocationItems.Request());

        // The search is lower case and Take keeps only the two nearest matches, nearest first.
        Assert.Equal(new[] { "NR-1003", "NR-1001" }, nearest.Select(s => s.Name));
        Assert.Equal("1 KM", nearest[0].DisplayDistance);
        // Assert.Single proves that only the one place with a marker remains.
        Assert.Equal(("Ridge Yard", "2 KM"), (Assert.Single(places).Name, places[0].DisplayDistance));
    }

    [Fact]
    public async Task ConnectivityService_goes_offline_and_syncs_when_the_network_is_back()
    {
        await using var app = await SyncTests.SignedIn();
        var connectivity = app.Get<IConnectivityService>();
        var synced = new TaskCompletionSource();
        // The event can fire more than once, so TrySetResult completes the task only on the first
        // time syncing ends.
        connectivity.SynchingChanged += (_, _) => { if (!connectivity.IsSyncing) synced.TrySetResult(); };
        connectivity.SetToSpottyServiceMode();

        await PhoneDevice.TakeNetworkAway();
        Assert.False(connectivity.IsConnected());
        await SyncTests.WorkOffline(app);
        await PhoneDevice.GiveNetworkBack();
        // The wait is capped at 30 s, so a sync that never ends fails the test instead of hanging
        // it.
        await synced.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.True(connectivity.IsConnected()); // the network back ends spotty mode too
        // The task completed while offline has the Completed status once the sync is done.
        Assert.Equal(TaskItemStatus.Completed, SyncTests.Task(app, new Guid("70000000-0000-0000-0000-000000000002")).Status);
        Assert.NotNull(await SyncTests.LastCache());
    }

    [Fact]
    public async Task Spotty_and_forced_offline_modes_hold_until_reset_and_last_across_launches()
    {
        await using var app = await CoreApp.StartAsync();
        var connectivity = app.Get<IConnectivityService>();

        // Spotty mode alone makes IsConnected false, even with a network.
        connectivity.SetToSpottyServiceMode();
        Assert.False(connectivity.IsConnected());
        await PhoneDevice.TakeNetworkAway();
        connectivity.ResetSpottyServiceMode(); // without network the mode stays
        connectivity.SetToOfflineMode();
        await PhoneDevice.GiveNetworkBack();
        // Forced offline mode still holds after the network comes back.
        Assert.False(connectivity.IsConnected());

        // A new service over the same mediator stands in for a relaunch: Initialize reads both
        // modes back from Preferences.
        var relaunched = new ConnectivityService(app.Mediator, app.Get<Microsoft.Extensions.Logging.ILogger<ConnectivityService>>());
        relaunched.Initialize();
        Assert.True(relaunched.InForcedOfflineMode);
        var told = false;
        relaunched.ConnectivityChanged += (_, _) => told = relaunched.IsConnected();
        relaunched.ResetOfflineMode();
        Assert.False(relaunched.IsConnected()); // spotty mode was kept too
        relaunched.ResetSpottyServiceMode();
        Assert.True(relaunched.IsConnected());
        Assert.True(told); // its listeners are told the app is online again
        // Both defaults are true, so this passes only if both keys are stored and set to false.
        Assert.False(Preferences.Get("forced-offline-mode", true) || Preferences.Get("spotty-service-mode", true));
    }

    /// <summary>
    /// The company number becomes the last hex digit of the id, so only 1 to 9 give a valid Guid:
    /// company 2 ends in ...000000002.
    /// </summary>
    private static void SwitchCompanyOnServer(CoreApp app, int company)
    {
        lock (app.Store.Gate) app.Store.UserByKey("technician").CompanyId = new Guid($"c0000000-0000-0000-0000-00000000000{company}");
    }

    [Fact]
    public async Task MobileCacheBehavior_keeps_an_answer_until_Reset_or_its_Window_ends()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        // A window already a second in the past stores an answer that is expired from the start.
        await app.Mediator.Send(new GetProfile.Request { Window = DateTimeOffset.Now.AddSeconds(-1) });

        SwitchCompanyOnServer(app, 2);
        var refetched = await app.Mediator.Send(new GetProfile.Request()); // the window had ended
        SwitchCompanyOnServer(app, 1);
        var cached = await app.Mediator.Send(new GetProfile.Request());    // kept 24 h by default
        var reset = await app.Mediator.Send(new GetProfile.Request { Reset = true });
        var after = await app.Mediator.Send(new GetProfile.Request());

        // The first two calls give company 2's name, because the cached answer outlives the switch
        // back to 1. Only Reset fetches company 1 again.
        Assert.Equal(new[] { "Copperleaf Utilities", "Copperleaf Utilities", "Ridgeline Services", "Ridgeline Services" },
            new[] { refetched, cached, reset, after }.Select(p => p.CompanyName));
    }

    [Fact]
    public async Task ResilientBehavior_retries_a_failed_call_and_only_an_unclear_failure_sets_spotty_mode()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        var connectivity = app.Get<IConnectivityService>();

        // A 503 fails the first call once. The one retry after 2 s succeeds and leaves the app
        // connected.
        lock (app.Store.Gate) app.Store.FailNext.Enqueue(503);
        var watch = Stopwatch.StartNew();
        Assert.Equal(2, (await app.Mediator.Send(new GetComments.Request(Nr1001))).Count);
        Assert.InRange(watch.Elapsed.TotalSeconds, 2, 6); // one retry, after 2 s
        Assert.True(connectivity.IsConnected());

        // A 504 is also retried and the call still returns both comments, but it turns spotty mode
        // on and stores it in Preferences.
        lock (app.Store.Gate) app.Store.FailNext.Enqueue(504);
        Assert.Equal(2, (await app.Mediator.Send(new GetComments.Request(Nr1001))).Count);
        Assert.False(connectivity.IsConnected());
        Assert.True(Preferences.Get("spotty-service-mode", false));
    }

    [Fact]
    public async Task A_401_reaches_the_caller_at_once_with_the_session_kept_for_the_app_to_end()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        // With no access tokens left, the store answers every call with 401.
        lock (app.Store.Gate) app.Store.AccessTokens.Clear();

        var watch = Stopwatch.StartNew();
        var error = await Assert.ThrowsAsync<ApiException>(() => app.Mediator.Send(new HasAccess.Request()));

        Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(2)); // not retried
        Assert.NotNull(await app.Get<ICurrentSession>().Get(CancellationToken.None));
        // A 401 does not switch the app into spotty mode.
        Assert.True(app.Get<IConnectivityService>().IsConnected());
    }
}
