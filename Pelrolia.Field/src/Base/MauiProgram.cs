using BarcodeScanning;
using CommunityToolkit.Maui;
using Pelrolia.Field.Common;
using Pelrolia.Field.Core;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;

namespace Pelrolia.Field.Base;

/// <summary>
/// The app's start: what the phone calls to build the app and its services.
/// </summary>
public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();

        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiMaps()
            .UseBarcodeScanning()
            .ConfigureRalroLiaFonts()
            // Core's UploadLogFile uploads the file of this name.
            .ConfigureLogging("spark.app");

        builder.ConfigureAndroidHandlers();

        builder.Services
            .ConfigureCoreServices()
            .ConfigureEndpoints()
            .ConfigureFieldControls()
            .ConfigureFieldBase()
            .ConfigureMediatRServices();

        return builder.Build();
    }
}
