// Stands in for the phone (Android) that runs the app: installs the device's MAUI Essentials services, its
// main thread and dispatcher through MAUI's own hooks, and gives tests and the host the controls a user or
// the world would use on a phone (position, network, picked file, permission answers, browser, window).
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Device;

public static class PhoneDevice
{
    private static readonly Lazy<PhoneMainThread> LazyMainThread = new(() =>
    {
        var mainThread = new PhoneMainThread();
        DispatcherProvider.SetCurrent(new PhoneDispatcherProvider(mainThread.Dispatcher));
        return mainThread;
    });

    private static PhoneConnectivity? _connectivity;
    private static PhoneBrowser? _browser;

    /// <summary>Where the device keeps its files: app data, cache, preferences and secure storage.</summary>
    public static string Folder { get; private set; } = "";

    /// <summary>The phone's one UI thread; MainThread and the dispatcher post to it.</summary>
    public static PhoneMainThread MainThread => LazyMainThread.Value;

    /// <summary>Where the device is; Geolocation answers it.</summary>
    public static Location Position { get; set; } = DefaultPosition;

    public static Location DefaultPosition => new(52.2681, -113.8112);

    /// <summary>The file the media and file pickers answer (a full path), or null for a user who cancels.</summary>
    public static string? PickedFile { get; set; }

    /// <summary>What the phone's user answers the OS's permission checks and prompts: Granted unless a test has them refuse.</summary>
    public static PermissionStatus PermissionAnswer { get; set; } = PermissionStatus.Granted;

    public static bool HasNetwork => _connectivity?.NetworkAccess == NetworkAccess.Internet;

    /// <summary>The addresses the app asked the browser to open, oldest first.</summary>
    public static IReadOnlyList<Uri> OpenedBrowserUris => _browser?.Opened ?? [];

    /// <summary>Installs the phone for this process with its files under deviceFolder (created if missing);
    /// a folder that already holds a device's files is that device after a restart. Call again to start
    /// another device; the main thread stays the same.</summary>
    public static void Install(string deviceFolder)
    {
        Folder = Path.GetFullPath(deviceFolder);
        Directory.CreateDirectory(Folder);
        var mainThread = MainThread;
        mainThread.ClearUnhandledExceptions();
        Position = DefaultPosition;
        PickedFile = null;
        PermissionAnswer = PermissionStatus.Granted;
        _connectivity = new PhoneConnectivity();
        _browser = new PhoneBrowser();

        Hook(typeof(Preferences), "SetDefault", new PhonePreferences(Path.Combine(Folder, "preferences.json")));
        Hook(typeof(SecureStorage), "SetDefault", new PhoneSecureStorage(Path.Combine(Folder, "secure-storage.json")));
        Hook(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(Folder));
        // On the phone the app's local application data is its app data folder (the log file lives there).
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", FileSystem.AppDataDirectory);
        Hook(typeof(Connectivity), "SetCurrent", _connectivity);
        Hook(typeof(Geolocation), "SetDefault", new PhoneGeolocation());
        Hook(typeof(WebAuthenticator), "SetDefault", new PhoneWebAuthenticator());
        Hook(typeof(MediaPicker), "SetDefault", new PhoneMediaPicker());
        Hook(typeof(FilePicker), "SetDefault", new PhoneFilePicker());
        Hook(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
        Hook(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
        Hook(typeof(DeviceDisplay), "SetCurrent", new PhoneDeviceDisplay());
        Hook(typeof(Browser), "SetDefault", _browser);
        Hook(typeof(Microsoft.Maui.ApplicationModel.MainThread), "SetCustomImplementation",
            (Func<bool>)(() => mainThread.IsCurrent), (Action<Action>)mainThread.Post);
        PhoneOs.Patch();
    }

    /// <summary>The network goes away; ConnectivityChanged is raised on the main thread, done when its handlers returned.</summary>
    public static Task TakeNetworkAway() => SetNetwork(false);

    /// <summary>The network comes back; ConnectivityChanged is raised on the main thread, done when its handlers returned.</summary>
    public static Task GiveNetworkBack() => SetNetwork(true);

    /// <summary>A window-scoped MauiContext built from the app's services (for ActivationState and the window's handler),
    /// whose animation manager ticks on the main thread.</summary>
    public static IMauiContext CreateMauiContext(IServiceProvider appServices) => new PhoneMauiContext(appServices, MainThread);

    /// <summary>Gives the window a handler holding the context, so that animations and services are found from its pages.</summary>
    public static void GiveWindowHandler(Window window, IMauiContext context) => window.Handler = new PhoneWindowHandler(context);

    private static Task SetNetwork(bool available)
    {
        var connectivity = _connectivity ?? throw new InvalidOperationException("Install the device first.");
        return MainThread.RunAsync(() => connectivity.Set(available));
    }

    private static void Hook(Type type, string method, params object[] arguments) =>
        (type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new MissingMethodException(type.FullName, method)).Invoke(null, arguments);
}
