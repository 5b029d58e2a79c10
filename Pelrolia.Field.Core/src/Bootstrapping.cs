/*
 * Registers the library's services with the dependency container and builds the sign-in and
 * gateway endpoint settings from device preferences. ConfigureCoreServices adds MediatR handler
 * scanning and the shared singletons. ConfigureEndpoints creates one settings object and one API
 * directory, fills them through UpdateSettings and UpdateApiDirectory, and registers those exact
 * instances. Both fill-in methods read the "Environment" preference to pick a production or
 * development host, then let a second preference override that host. The registered instances keep
 * the URLs computed at registration until one of the fill-in methods runs on them again.
 */
using CommunityToolkit.Mvvm.Messaging;
using Pelrolia.Field.Core.Core;
using Pelrolia.Field.Core.Locations;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Pelrolia.Field.Core;

public static class Bootstrapping
{
    /// <summary>
    /// Each AddMediatR call scans one assembly for request handlers: the one holding
    /// IConnectivityService, and the tasking engine assembly holding GenerateExecutionItem. Every
    /// other registration is a singleton, so one session and one authenticator are shared across
    /// the app.
    /// </summary>
    public static IServiceCollection ConfigureCoreServices(this IServiceCollection services)
    {
        services.AddMediatR(config =>
        {
            config.RegisterServicesFromAssemblies(typeof(Connectivity.IConnectivityService).Assembly);
        });

        services.AddMediatR(
            config => config.RegisterServicesFromAssemblies(typeof(Pelrolia.Inventory.Tasking.Engine.Execution.GenerateExecutionItem).Assembly));

        //Rest
        services.AddSingleton<Apis.Services.IMobileApiFactory, Apis.Services.MobileApiFactory>();

        //Auth
        services.AddSingleton<Authentication.ICurrentSession, Authentication.CurrentSession>();
        services.AddSingleton<Authentication.IAuthenticator, Authentication.Authenticator>();

        //Connectivity
        services.AddSingleton<Connectivity.IConnectivityService, Connectivity.ConnectivityService>();

        //Location
        services.AddSingleton<LocationService>();

        return services;
    }

    public static IServiceCollection ConfigureEndpoints(this IServiceCollection services)
    {
        // The instance is built and filled eagerly, so preferences must be set before this runs to
        // take effect.
        services.AddSingleton(new Authentication.AuthenticationSettings().UpdateSettings());

        services.AddSingleton(new Apis.Services.ApiDirectory().UpdateApiDirectory());

        return services;
    }

    public static Authentication.IAuthenticationSettings UpdateSettings(this Authentication.IAuthenticationSettings authenticationSettings)
    {
        // The comparison is ordinal and case-sensitive. Only the exact value "prod", or no stored
        // value, selects production; "Prod" or "staging" select development.
        var prefix = Microsoft.Maui.Storage.Preferences.Get("Environment", "prod") == "prod" ? "https://id.example" : "https://id.dev.example";
        // A set "IdentityUrl" preference points sign-in at another host, such as a local stand-in.
        prefix = Microsoft.Maui.Storage.Preferences.Get("IdentityUrl", prefix);

        // Paths are joined by plain concatenation, so an override prefix needs no trailing slash.
        // A prefix of "host/" would give "host//connect/authorize".
        authenticationSettings.AuthorizeEndpoint = new Uri(prefix + "/connect/authorize");
        authenticationSettings.TokenEndpoint = new Uri(prefix + "/connect/token");
        authenticationSettings.LogoutEndpoint= new Uri(prefix + "/account/logout");
        authenticationSettings.IntrospectionEndpoint = new Uri(prefix + "/connect/introspect");
        // The callback uses the app's custom scheme and does not follow the prefix, so it is the
        // same in every environment.
        authenticationSettings.CallbackUrl = new Uri("field.app://auth/");
        authenticationSettings.ClientId = "<client-id>";
        authenticationSettings.ClientSecret = "<client-secret>";
        authenticationSettings.Scope = "offline_access openid profile pelrolia_profile_api pelrolia_inventory_api pelrolia_task_api pelrolia_ingestion_api";

        return authenticationSettings;
    }

    public static Apis.Services.IApiDirectory UpdateApiDirectory(this Apis.Services.IApiDirectory apiDirectory)
    {
        // Uses the same host selection as UpdateSettings; the object is filled in place and
        // returned so the call can be chained inside registration.
        var prefix = Microsoft.Maui.Storage.Preferences.Get("Environment", "prod") == "prod" ?
            "https://gateways.technician.example" :
            "https://gateways.technician.dev.example";
        // A set "GatewayUrl" preference points the gateways at another host.
        prefix = Microsoft.Maui.Storage.Preferences.Get("GatewayUrl", prefix);

        // Every API URL is this one prefix plus a fixed path, so a single override redirects all
        // of them together.
        apiDirectory.ProfileApiUrl = new Uri(prefix + "/profile");
        apiDirectory.InventoryApiUrl = new Uri(prefix + "/technician/inventory");
        apiDirectory.TagApiUrl = new Uri(prefix + "/tag");
        apiDirectory.AnchorApiUrl = new Uri(prefix + "/anchors");
        apiDirectory.TaskApiUrl = new Uri(prefix + "/task");
        apiDirectory.LogApiUrl = new Uri(prefix + "/technician/logs");
        apiDirectory.PermissionUrl = new Uri(prefix + "/technician");
        apiDirectory.AreaUrl = new Uri(prefix + "/areas");
        apiDirectory.DivisionUrl = new Uri(prefix + "/divisions");
        apiDirectory.AccountUrl= new Uri(prefix + "/account");

        apiDirectory.ExecutionUrl = new Uri(prefix + "/technician/tasks/execution");
        apiDirectory.LocationsUrl = new Uri(prefix + "/technician/locations");

        apiDirectory.TemplateUrl = new Uri(prefix + "/technician/templates");

        return apiDirectory;
    }
}
