/*
 * Tests what happens at launch. Each test starts the app cold with FieldApp.StartAsync and checks
 * where it lands: the login page, the offline page, or past login when a session is stored. The
 * evidence comes from the app's log file, the server's counters and the local caches.
 */
using Akavache;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Device;
using Pelrolia.Field.Tests.Support;
using Xunit;

namespace Pelrolia.Field.Tests.App;

[Collection(PhoneCollection.Name)]
public class StartTests
{
    [Fact]
    public async Task The_app_starts_on_the_login_page_and_logs_its_start()
    {
        await using var app = await FieldApp.StartAsync();

        await app.WaitForPage<LoginPage>();
        var log = Path.Combine(FileSystem.AppDataDirectory, "spark.app.log");
        // The test polls until the log file exists and holds the start line. ReadShared is used
        // because the app is still writing the file.
        await FieldApp.Until(() => File.Exists(log) && ReadShared(log).Contains("Starting Application"));
        // Nobody has signed in: nothing is synced at launch.
        await Task.Delay(500);
        // The log must not show the cache-reset marker.
        Assert.DoesNotContain("RESET CACHE", ReadShared(log));
    }

    [Fact]
    public async Task Signing_in_offline_opens_Offline()
    {
        await using var app = await FieldApp.StartAsync();
        await app.WaitForPage<LoginPage>();
        // The network is removed while the login page is showing, before sign-in is pressed.
        await PhoneDevice.TakeNetworkAway();

        await app.PressSignIn();

        await app.WaitForPage<Offline>();
        // No token was issued, so the offline page came without any call to the server.
        Assert.Equal(0, app.Store.Counts.GetValueOrDefault("tokensIssued"));
    }

    [Fact]
    public async Task A_stored_session_goes_past_login_and_syncs_at_launch_until_the_server_forgets_it()
    {
        await using var app = await FieldApp.StartAsync();
        await app.PressSignIn();
        await app.WaitForPage<PermissionsPage>();

        await app.RestartAsync();
        await app.WaitForPage<PermissionsPage>();
        // Last_Cache in the local cache is set once the sync at launch has run.
        await FieldApp.Until(() => FieldApp.Cached<DateTimeOffset?>("Last_Cache") != null);

        // Clearing the server's tokens makes it forget the stored session. At the next launch the
        // app drops current-session from the secure cache and stays on login.
        lock (app.Store.Gate) app.Store.AccessTokens.Clear();
        await app.RestartAsync();
        await FieldApp.Until(() => FieldApp.Cached<object>("current-session", BlobCache.Secure) == null);
        await Task.Delay(500);
        Assert.IsType<LoginPage>(app.CurrentPage);
    }

    static string ReadShared(string path)
    {
        // FileShare.ReadWrite allows the file to be opened while the logger still holds it for
        // writing.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }
}
