using CommunityToolkit.Maui;
#if ANDROID
using Pelrolia.Field.App.Handlers;
using Map = Microsoft.Maui.Controls.Maps.Map;
#endif
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.ViewModels;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Core.Behaviors;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Hosting;
using Serilog;
using Serilog.Events;

namespace Pelrolia.Field.Base;

public static class Bootstrapping
{
    /// <summary>
    /// Every page and view model is a singleton, so each has one instance for the app's lifetime
    /// and keeps its state between navigations.
    /// </summary>
    public static IServiceCollection ConfigureFieldBase(this IServiceCollection services)
    {
        //Services
        services.AddSingleton<NavigationService>();

        //ViewModels
        services.AddSingleton<LoginViewModel>();
        services.AddSingleton<InitializeViewModel>();
        services.AddSingleton<NoAccessViewModel>();
        services.AddSingleton<OfflineViewModel>();
        services.AddSingleton<PermissionsPageViewModel>();
        services.AddSingleton<MapPageViewModel>();
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<TaskDetailsPageViewModel>();

        //Views
        services.AddSingleton<LoginPage>();
        services.AddSingleton<Initialize>();
        services.AddSingleton<NoAccess>();
        services.AddSingleton<Offline>();
        services.AddSingleton<PermissionsPage>();
        services.AddSingleton<MapPage>();
        services.AddSingleton<SettingsPage>();
        services.AddSingleton<TaskPage>();

        return services;
    }

    public static MauiAppBuilder ConfigureAndroidHandlers(this MauiAppBuilder builder)
    {
#if ANDROID
        builder.ConfigureMauiHandlers(handlers =>
        {
            // Replaces the stock Map and SearchBar handlers on Android.
            handlers.AddHandler<Map, FieldMapHandler>();
            handlers.AddHandler<SearchBar, CustomSearchBarHandler>();
        });
#endif
        return builder;
    }

    public static MauiAppBuilder ConfigureIosHandlers(this MauiAppBuilder builder)
    {
        builder.ConfigureMauiHandlers(handlers =>
        {
        });

        return builder;
    }

    public static MauiAppBuilder ConfigureRalroLiaFonts(this MauiAppBuilder builder)
    {
        // The second argument is the alias that FontFamily values use, so renaming one breaks
        // those references. Each file name must match a bundled font file.
        builder.ConfigureFonts(fonts =>
        {
            fonts.AddFont("Gilroy-Bold.otf", "GilroyBold");
            fonts.AddFont("Gilroy-BoldItalic.otf", "GilroyBoldItalic");
            fonts.AddFont("Gilroy-Regular.otf", "GilroyRegular");
            fonts.AddFont("Gilroy-RegularItalic.otf", "GilroyRegularItalic");
            fonts.AddFont("Font Awesome 6 Duotone-Solid-900.otf", "FADuo");
            fonts.AddFont("Font Awesome 6 Pro-Light-300.otf", "FALight");
            fonts.AddFont("Font Awesome 6 Pro-Regular-400.otf", "FAReg");
            fonts.AddFont("Font Awesome 6 Pro-Solid-900.otf", "FASolid");
            fonts.AddFont("Font Awesome 6 Pro-Thin-100.otf", "FAThin");
        });

        return builder;
    }

    public static IServiceCollection ConfigureMediatRServices(this IServiceCollection services)
    {
        // Only this assembly is scanned, so handlers defined in other assemblies are not
        // registered.
        services.AddMediatR(cfg =>
            cfg.RegisterServicesFromAssemblies(System.Reflection.Assembly.GetExecutingAssembly()));

        // Registration order is pipeline order: ResilientBehavior is outermost and wraps
        // MobileCacheBehavior, which wraps the handler.
        services.AddTransient(typeof(IPipelineBehavior<,>), typeof(ResilientBehavior<,>));
        services.AddTransient(typeof(IPipelineBehavior<,>), typeof(MobileCacheBehavior<,>));
        return services;
    }

    public static MauiAppBuilder ConfigureLogging(this MauiAppBuilder builder, string appName)
    {
        // The file receives Information and above, while the console also receives Debug. The file
        // never rolls, so once it reaches 10,000,000 bytes, further events are not written to it.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(
                path: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"{appName}.log"),
                restrictedToMinimumLevel: LogEventLevel.Information,
                rollingInterval: RollingInterval.Infinite,
                retainedFileCountLimit: 1,
                outputTemplate:
                        "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] [{SourceContext}] {Message}{NewLine}{Exception}",
                fileSizeLimitBytes: 10000000,
                shared: false)
            .WriteTo.Console(LogEventLevel.Debug)
            .CreateLogger();

        // With no logger argument, log calls go through the static Log.Logger assigned above.
        builder.Logging.AddSerilog();

        return builder;
    }
}
