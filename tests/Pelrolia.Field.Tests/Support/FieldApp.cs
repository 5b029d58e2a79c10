using System.Reactive.Linq;
using System.Reflection;
using Akavache;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using Pelrolia.Field.Base;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.ViewModels;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using Xunit;

namespace Pelrolia.Field.Tests.Support;

/// <summary>
/// The app as the phone starts it: MauiProgram.CreateMauiApp() on the phone's main thread, its window
/// created and started (App.OnStart), against the server stand-in.
/// </summary>
public sealed class FieldApp : IAsyncDisposable
{
    public WebApplication Server { get; private set; }
    public MauiApp Maui { get; private set; }
    public Window Window { get; private set; }
    public string DeviceFolder { get; private set; }
    public Store Store => Server.GetStore();

    public static async Task<FieldApp> StartAsync(string user = "technician")
    {
        var server = await StubServer.StartAsync("http://127.0.0.1:0", user);
        CoreApp.InstallDevice(server.Address());
        var app = new FieldApp { Server = server, DeviceFolder = PhoneDevice.Folder };
        await app.OpenAsync();
        return app;
    }

    /// <summary>Closes the app and opens it again on the same device, as a phone's restart does, with or without network.</summary>
    public async Task RestartAsync(bool withoutNetwork = false)
    {
        StopListening();
        PhoneDevice.Install(DeviceFolder);
        if (withoutNetwork) await PhoneDevice.TakeNetworkAway();
        await OpenAsync();
    }

    private Task OpenAsync() => PhoneDevice.MainThread.RunAsync(() =>
    {
        WeakReferenceMessenger.Default.Reset();
        Maui = MauiProgram.CreateMauiApp();
        var context = PhoneDevice.CreateMauiContext(Maui.Services);
        Window = (Window)Maui.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
        PhoneDevice.GiveWindowHandler(Window, context);
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
    });

    public T Get<T>() => Maui.Services.GetRequiredService<T>();

    /// <summary>Presses Sign In on the login page.</summary>
    public async Task PressSignIn() => await Press((await WaitForPage<LoginPage>()).FindByName<Button>("SignInButton"));

    /// <summary>Goes to the page as the app's own navigation does.</summary>
    public Task Navigate(string page, Guid? id = null) => OnMain(() => Get<NavigationService>().Navigate(page, id));

    /// <summary>Signed in as a user does it: <paramref name="before"/> (the server's data before the user comes), Sign In,
    /// Initialize's checks granted, the Permissions page's Set, then the map.</summary>
    public static async Task<FieldApp> OnTheMapAsync(string user = "technician", Func<FieldApp, Task> before = null)
    {
        var app = await StartAsync(user);
        if (before != null) await before(app);
        await app.PressSignIn();
        await app.SetPermissionsAsync();
        await app.WaitForPage<MapPage>();
        await Until(() => app.Get<MapPageViewModel>().IsInitialized);
        return app;
    }

    /// <summary>On the Permissions page: the divisions the user has (else the first) where divisions are asked for, the
    /// areas the user has (else the first), then Set.</summary>
    public async Task SetPermissionsAsync()
    {
        var page = await WaitForPage<PermissionsPage>();
        var permissions = (PermissionsPageViewModel)page.BindingContext;
        // A page shown again keeps its last Set's loading panel until it has loaded anew.
        await Until(() => !permissions.ShowLoading && (permissions.ShowAreas || permissions.ShowDivisions));
        if (permissions.ShowDivisions)
        {
            if (!permissions.DivisionControl.Items.Any(d => d.IsSelected))
                await Toggle((await Descendants<Switch>(page.FindByName<VerticalStackLayout>("DivisionList")))[0]);
            await Press(page.FindByName<Button>("SetDivisionsButton"));
            await Until(() => permissions.ShowAreas);
        }
        if (!permissions.AreaControl.Items.Any(a => a.IsSelected))
            await Toggle((await Descendants<Switch>(page.FindByName<VisualElement>("AreaFilter")))[0]);
        await Press(page.FindByName<Button>("SetAreasButton"));
    }

    /// <summary>Whether the task's start, sent in the background, is done: the server has the route it adds, and its
    /// execution item has then left the starts waiting to be sent.</summary>
    public bool StartSent(Guid taskId, Guid executionItemId)
    {
        lock (Store.Gate)
            if (Store.FindTask(taskId).Routes.Count == 0) return false;
        return Cached<List<Guid>>("start-actions")?.Contains(executionItemId) == false;
    }

    /// <summary>Whether the sync begun after <paramref name="since"/> is done: its last step, the cache reset, has
    /// stamped the time, and the connectivity service has ended it.</summary>
    public bool SyncedSince(DateTimeOffset since) => Cached<DateTimeOffset?>("Last_Cache") > since && !Get<IConnectivityService>().IsSyncing;

    /// <summary>The server is slow to answer: it holds every request until the returned handle is disposed.</summary>
    public IDisposable HoldServer()
    {
        var answer = new ManualResetEventSlim();
        var holding = new ManualResetEventSlim();
        var server = Task.Run(() => { lock (Store.Gate) { holding.Set(); answer.Wait(); } });
        holding.Wait();
        return System.Reactive.Disposables.Disposable.Create(() => { answer.Set(); server.Wait(); });
    }

    /// <summary>What the device's cache holds under the key, or the default when it holds nothing live there.</summary>
    public static T Cached<T>(string key, IBlobCache cache = null)
    {
        try { return (cache ?? BlobCache.LocalMachine).GetObject<T>(key).Wait(); }
        catch (KeyNotFoundException) { return default; }
    }

    /// <summary>A day passes on the device: every cached entry that expires (after 24 hours) has expired.</summary>
    public static void ADayGoesBy()
    {
        var path = Path.Combine(FileSystem.AppDataDirectory, "Akavache", "LocalMachine.json");
        var entries = JObject.Parse(File.ReadAllText(path));
        foreach (var entry in entries.Properties().Select(p => p.Value).Where(e => e["Expires"]!.Type != JTokenType.Null))
            entry["Expires"] = DateTimeOffset.Now.AddMinutes(-1).ToString("o");
        File.WriteAllText(path, entries.ToString());
    }

    public Page CurrentPage => ((NavigationPage)Window.Page).CurrentPage;

    /// <summary>Waits until the page shown is a T (navigation is posted to the main thread).</summary>
    public async Task<T> WaitForPage<T>() where T : Page
    {
        for (var i = 0; i < 200 && CurrentPage is not T; i++)
            await Task.Delay(50);
        return Assert.IsType<T>(CurrentPage);
    }

    /// <summary>Waits until the condition holds, or fails after ten seconds.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>Presses a button as a finger does, on the main thread.</summary>
    public static Task Press(Button button) => PhoneDevice.MainThread.RunAsync(() => ((IButtonController)button).SendClicked());

    public static Task OnMain(Action work) => PhoneDevice.MainThread.RunAsync(work);

    /// <summary>Flips a switch as a finger does.</summary>
    public static Task Toggle(Switch sw) => OnMain(() => ((ISwitch)sw).IsOn = !sw.IsToggled);

    public static Task<List<T>> Descendants<T>(Element root) =>
        PhoneDevice.MainThread.RunAsync(() => root.GetVisualTreeDescendants().OfType<T>().ToList());

    // The location service's timer would go on polling into the next test's device.
    private void StopListening() =>
        (typeof(LocationService).GetField("_locationUpdateTimer", BindingFlags.NonPublic | BindingFlags.Instance)
            ?.GetValue(Get<LocationService>()) as System.Timers.Timer)?.Dispose();

    public async ValueTask DisposeAsync()
    {
        StopListening();
        WeakReferenceMessenger.Default.Reset();
        await Server.StopAsync();
        await Server.DisposeAsync();
    }
}
