using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Pelrolia.Field.Core;
using Pelrolia.Field.Core.Behaviors;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using Xunit;

namespace Pelrolia.Field.Tests.Support;

/// <summary>The phone, the cache and MAUI's application are process-wide: tests that use them run one at a time.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class PhoneCollection
{
    public const string Name = "Phone";
}

/// <summary>
/// The server stand-in on a free port of 127.0.0.1, a new device pointed at it, and Core registered as
/// its Bootstrapping does, with the pipeline behaviours in the order the app's ConfigureMediatRServices gives.
/// </summary>
public sealed class CoreApp : IAsyncDisposable
{
    public WebApplication Server { get; private set; }
    public IServiceProvider Services { get; private set; }
    public IMediator Mediator => Services.GetRequiredService<IMediator>();
    public Store Store => Server.GetStore();

    public static async Task<CoreApp> StartAsync(string user = "technician")
    {
        var server = await StubServer.StartAsync("http://127.0.0.1:0", user);
        InstallDevice(server.Address());
        var services = AddCore(new ServiceCollection().AddLogging()).BuildServiceProvider();
        return new CoreApp { Server = server, Services = services };
    }

    /// <summary>Core's services and the two pipeline behaviours, in the app's order.</summary>
    public static IServiceCollection AddCore(IServiceCollection services) => services
        .ConfigureCoreServices()
        .ConfigureEndpoints()
        .AddTransient(typeof(IPipelineBehavior<,>), typeof(ResilientBehavior<,>))
        .AddTransient(typeof(IPipelineBehavior<,>), typeof(MobileCacheBehavior<,>));

    /// <summary>A new device, in a folder of its own, whose settings point the app at the server.</summary>
    public static void InstallDevice(string serverUrl)
    {
        PhoneDevice.Install(Path.Combine(Path.GetTempPath(), "pelrolia-tests", Guid.NewGuid().ToString("N")));
        Preferences.Set("IdentityUrl", serverUrl);
        Preferences.Set("GatewayUrl", serverUrl);
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public async ValueTask DisposeAsync()
    {
        await Server.StopAsync();
        await Server.DisposeAsync();
    }
}
