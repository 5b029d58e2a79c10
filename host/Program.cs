// The example that does the phone's part and no more: installs the phone stand-in, points the app at the
// server, builds the app with MauiProgram.CreateMauiApp() on the phone's main thread, creates and starts its
// window, and prints the page shown.
// Usage: dotnet run --project host -- <server address> [device folder]
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Pelrolia.Field.Base;
using Pelrolia.Field.Device;

var server = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
var deviceFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "pelrolia-field-device");

PhoneDevice.Install(deviceFolder);
Preferences.Set("IdentityUrl", server);
Preferences.Set("GatewayUrl", server);

var window = await PhoneDevice.MainThread.RunAsync(() =>
{
    var mauiApp = MauiProgram.CreateMauiApp();
    var context = PhoneDevice.CreateMauiContext(mauiApp.Services);
    var app = (IApplication)mauiApp.Services.GetRequiredService<IApplication>();
    var window = (Window)app.CreateWindow(new ActivationState(context));
    PhoneDevice.GiveWindowHandler(window, context);
    ((IWindow)window).Created();
    ((IWindow)window).Activated();
    return window;
});

// The first page decides where to go (a stored session goes straight on): give it a moment.
await Task.Delay(TimeSpan.FromSeconds(3));
var shown = await PhoneDevice.MainThread.RunAsync(() => ((NavigationPage)window.Page).CurrentPage.GetType().Name);
Console.WriteLine($"Shown: {shown}");
