// Stands in for the phone's sensors, network, pickers, browser and facts behind MAUI Essentials: Connectivity,
// Geolocation, MediaPicker, FilePicker, Browser, AppInfo, DeviceInfo and DeviceDisplay.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Device;

internal sealed class PhoneConnectivity : IConnectivity
{
    public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

    /// <summary>
    /// Gives WiFi whenever there is internet and nothing otherwise, where MAUI reports the device's
    /// actual connection types.
    /// </summary>
    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        NetworkAccess == NetworkAccess.Internet ? [ConnectionProfile.WiFi] : [];

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    public void Set(bool available)
    {
        var access = available ? NetworkAccess.Internet : NetworkAccess.None;
        if (access == NetworkAccess) return;
        NetworkAccess = access;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access, ConnectionProfiles));
    }
}

/// <summary>Answers the device's set position; continuous listening is not stood in for (nothing calls it).</summary>
internal sealed class PhoneGeolocation : IGeolocation
{
    /// <summary>
    /// Always a fresh fix, where MAUI returns its cached location, possibly null.
    /// </summary>
    public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult<Location?>(Fix());

    /// <summary>
    /// The request's accuracy and timeout and the token are ignored; MAUI honours them.
    /// </summary>
    public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult<Location?>(Fix());

    public bool IsListeningForeground => false;

    public bool IsEnabled => true;

    public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }

    public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }

    /// <summary>
    /// Never starts listening, unlike MAUI, which begins foreground updates.
    /// </summary>
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);

    public void StopListeningForeground()
    {
    }

    private static Location Fix() => new(PhoneDevice.Position) { Timestamp = DateTimeOffset.UtcNow, Accuracy = 5 };
}

/// <summary>The file the device holds that the user picks or takes (its type is the OS's, from its extension).</summary>
internal static class PickedFiles
{
    public static FileResult? Picked() => PhoneDevice.PickedFile is { } path ? new FileResult(path) : null;

    public static List<FileResult> PickedList() => Picked() is { } file ? [file] : [];
}

internal sealed class PhoneMediaPicker : IMediaPicker
{
    public bool IsCaptureSupported => true;

    public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(PickedFiles.Picked());

    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) => Task.FromResult(PickedFiles.PickedList());

    /// <summary>
    /// Capture returns the held file too; MAUI opens the camera instead.
    /// </summary>
    public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(PickedFiles.Picked());

    public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => Task.FromResult(PickedFiles.Picked());

    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => Task.FromResult(PickedFiles.PickedList());

    public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => Task.FromResult(PickedFiles.Picked());
}

internal sealed class PhoneFilePicker : IFilePicker
{
    /// <summary>
    /// PickOptions file types are ignored, where MAUI filters by them.
    /// </summary>
    public Task<FileResult?> PickAsync(PickOptions? options = null) => Task.FromResult(PickedFiles.Picked());

    public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
        Task.FromResult<IEnumerable<FileResult>?>(PickedFiles.PickedList());
}

/// <summary>Records what it is asked to open; nothing is shown.</summary>
internal sealed class PhoneBrowser : IBrowser
{
    private readonly List<Uri> _opened = [];

    public IReadOnlyList<Uri> Opened
    {
        get { lock (_opened) return _opened.ToList(); }
    }

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        lock (_opened) _opened.Add(uri);
        return Task.FromResult(true);
    }
}

internal sealed class PhoneAppInfo : IAppInfo
{
    public string PackageName => "com.pelrolia.field";

    public string Name => "Pelrolia Field";

    public string VersionString => "1.0.0";

    public Version Version => new(1, 0, 0);

    public string BuildString => "1";

    /// <summary>
    /// Does nothing; MAUI opens the app's settings page.
    /// </summary>
    public void ShowSettingsUI()
    {
    }

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

internal sealed class PhoneDeviceInfo : IDeviceInfo
{
    public string Model => "Stand-in phone";

    public string Manufacturer => "Pelrolia";

    public string Name => "Field device";

    public string VersionString => "14";

    public Version Version => new(14, 0);

    public DevicePlatform Platform => DevicePlatform.Android;

    public DeviceIdiom Idiom => DeviceIdiom.Phone;

    public DeviceType DeviceType => DeviceType.Virtual;
}

internal sealed class PhoneDeviceDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}
