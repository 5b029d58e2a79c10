// Stands in for the phone's window handler: what the platform gives a MAUI window, a handler whose MauiContext is
// built from the app's services, so pages find their services and an animation manager (ticking on the main thread).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Animations;

namespace Pelrolia.Field.Device;

internal sealed class PhoneMauiContext : IMauiContext, IKeyedServiceProvider
{
    private readonly IServiceProvider _services;
    private readonly IAnimationManager _animations;

    public PhoneMauiContext(IServiceProvider appServices, PhoneMainThread mainThread)
    {
        _services = appServices.CreateScope().ServiceProvider;
        _animations = new AnimationManager(new MainThreadTicker(mainThread));
    }

    public IServiceProvider Services => this;

    public IMauiHandlersFactory Handlers => _services.GetRequiredService<IMauiHandlersFactory>();

    public object? GetService(Type serviceType) =>
        serviceType == typeof(IAnimationManager) ? _animations
        : serviceType == typeof(ITicker) ? _animations.Ticker
        : _services.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) => _services.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) => _services.GetRequiredKeyedService(serviceType, serviceKey);
}

internal sealed class PhoneWindowHandler(IMauiContext context) : IElementHandler
{
    /// <summary>
    /// A bare object; a MAUI handler holds the platform's native view here.
    /// </summary>
    public object PlatformView { get; } = new();

    public IElement? VirtualView { get; private set; }

    public IMauiContext? MauiContext { get; private set; } = context;

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

    public void SetVirtualView(IElement view) => VirtualView = view;

    /// <summary>
    /// Drops property updates and commands, where a MAUI handler maps them onto its platform view.
    /// </summary>
    public void UpdateValue(string property)
    {
    }

    public void Invoke(string command, object? args = null)
    {
    }

    public void DisconnectHandler() => VirtualView = null;
}

/// <summary>Ticks animations on the main thread at MaxFps.</summary>
internal sealed class MainThreadTicker(PhoneMainThread mainThread) : ITicker
{
    private Microsoft.Maui.Dispatching.IDispatcherTimer? _timer;

    public bool IsRunning => _timer?.IsRunning == true;

    public bool SystemEnabled => true;

    public int MaxFps { get; set; } = 60;

    public Action? Fire { get; set; }

    public void Start()
    {
        if (IsRunning) return;
        _timer = mainThread.Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
        _timer.Tick += (_, _) => Fire?.Invoke();
        _timer.Start();
    }

    public void Stop()
    {
        _timer?.Stop();
        _timer = null;
    }
}
