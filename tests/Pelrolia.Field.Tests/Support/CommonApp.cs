using System.Reflection;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Pelrolia.Field.Common;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;

namespace Pelrolia.Field.Tests.Support;

/// <summary>
/// Core's app (server stand-in, fresh device, Core's services as CoreApp registers them) joined with Common's
/// controls (ConfigureFieldControls, which brings the toolkit's popup service), and an Application with
/// FieldStyles merged whose one window shows a NavigationPage and holds the phone's window handler.
/// Toasts are read from the app's log.
/// </summary>
public sealed class CommonApp : IAsyncDisposable
{
    public WebApplication Server { get; private set; }
    public IServiceProvider Services { get; private set; }
    public IMediator Mediator => Services.GetRequiredService<IMediator>();
    public Store Store => Server.GetStore();
    public Window Window { get; private set; }
    public INavigation Navigation => Window.Page!.Navigation;
    public IReadOnlyList<string> Toasts => _log.Toasts;

    private readonly ToastLog _log = new();

    /// <summary>Starts the app and runs <paramref name="job"/> on the phone's main thread, as the app's own code runs;
    /// nothing may escape to the main thread meanwhile (on a phone it would end the app).</summary>
    public static async Task RunAsync(Func<CommonApp, Task> job, string user = "technician")
    {
        await using var app = await StartAsync(user);
        await PhoneDevice.MainThread.RunAsync(() => job(app));
        Xunit.Assert.Empty(PhoneDevice.MainThread.UnhandledExceptions);
    }

    public static async Task<CommonApp> StartAsync(string user = "technician")
    {
        var app = new CommonApp { Server = await StubServer.StartAsync("http://127.0.0.1:0", user) };
        CoreApp.InstallDevice(app.Server.Address());
        app.Services = CoreApp.AddCore(new ServiceCollection().AddLogging(logging => logging.AddProvider(app._log)))
            .ConfigureFieldControls()
            .BuildServiceProvider();
        await PhoneDevice.MainThread.RunAsync(() =>
        {
            var application = new PhoneApplication(new Window(new NavigationPage(new ContentPage())));
            Application.Current = application;
            application.Resources.MergedDictionaries.Add(new FieldStyles());
            var context = PhoneDevice.CreateMauiContext(app.Services);
            app.Window = (Window)((IApplication)application).CreateWindow(new ActivationState(context));
            PhoneDevice.GiveWindowHandler(app.Window, context);
        });
        return app;
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>Puts the view on a page on top of the window's navigation.</summary>
    public Task ShowAsync(View view) => Navigation.PushAsync(new ContentPage { Content = view }, false);

    /// <summary>The views of type T under <paramref name="root"/> (visual tree order) that match.</summary>
    public static List<T> Find<T>(IVisualTreeElement root, Func<T, bool> where = null) =>
        root.GetVisualTreeDescendants().OfType<T>().Where(where ?? (_ => true)).ToList();

    /// <summary>A press of the button, as the user's tap.</summary>
    public static void Press(Button button) => ((IButtonController)button).SendClicked();

    /// <summary>A finger's tap on a view that listens for one.</summary>
    public static void Tap(View view) => typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!
        .Invoke(view.GestureRecognizers.OfType<TapGestureRecognizer>().Single(), [view, null]);

    /// <summary>Whether the element and every element holding it are visible.</summary>
    public static bool Shown(Element element) => element is null || (element is not VisualElement { IsVisible: false } && Shown(element.Parent));

    /// <summary>Lets the main thread run posted work until the condition holds (5 s at most).</summary>
    public static async Task<bool> Until(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 10)
        {
            if (waited > 5000) return false;
            await Task.Delay(10);
        }
        return true;
    }

    public async ValueTask DisposeAsync()
    {
        await PhoneDevice.MainThread.RunAsync(() => Application.Current = null);
        await Server.StopAsync();
        await Server.DisposeAsync();
    }

    private sealed class PhoneApplication(Window window) : Application
    {
        protected override Window CreateWindow(IActivationState activationState) => window;
    }

    private sealed class ToastLog : ILoggerProvider, ILogger
    {
        private readonly List<string> _toasts = [];

        public IReadOnlyList<string> Toasts
        {
            get { lock (_toasts) return _toasts.ToList(); }
        }

        public ILogger CreateLogger(string categoryName) => categoryName == "Toast" ? this : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            lock (_toasts) _toasts.Add(formatter(state, exception));
        }

        public bool IsEnabled(LogLevel logLevel) => true;

        public IDisposable BeginScope<TState>(TState state) => null;

        public void Dispose()
        {
        }
    }
}
