using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Logs;
using Pelrolia.Field.Core.Sync;
using MediatR;

namespace Pelrolia.Field.Base;

public partial class App : Application
{
    private readonly IServiceProvider _services;

    public App(IServiceProvider services)
    {
        _services = services;

        InitializeComponent();
    }

    /// <summary>
    /// The window's page is a NavigationPage, on which NavigationService stacks the pages, with the
    /// sign-in page at its root.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new NavigationPage(_services.GetRequiredService<LoginPage>()));
    }

    protected override async void OnStart()
    {
        base.OnStart();

        var mediator = _services.GetRequiredService<IMediator>();
        await mediator.Send(new LogAppStartup.Request());

        // The map listens to the device's moves.
        _services.GetRequiredService<LocationService>().StartListening();

        // Nothing to sync until someone has signed in.
        if (await _services.GetRequiredService<ICurrentSession>().Get(CancellationToken.None) is not null)
        {
            await mediator.Send(new SyncAtLaunch.Command());
        }
    }

    protected override async void OnSleep()
    {
        base.OnSleep();

        await _services.GetRequiredService<IMediator>().Send(new LogAppShutdown.Request());
    }
}
