/*
 * Registers the shared field UI services on a dependency injection container. It adds MediatR
 * handlers from this assembly, transient view models, one drawer service and two popups tied to
 * their view models.
 */
using CommunityToolkit.Maui;
using Pelrolia.Field.Common.Confirmation;
using Pelrolia.Field.Common.Controls.Drawer;
using Pelrolia.Field.Common.QrCode;
using Pelrolia.Field.Common.Tasks;
using Pelrolia.Inventory.Tasking.Engine;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace Pelrolia.Field.Common;

public static class Bootstrapping
{
    public static IServiceCollection ConfigureFieldControls(this IServiceCollection services)
    {
        services.AddMediatR(config => config.RegisterServicesFromAssemblies(typeof(Bootstrapping).Assembly));

        services.AddTransient<TaskViewModel>();
        services.AddTransient<TaskProgressViewModel>();

        // Singleton, so every consumer resolved from this container gets the same DrawerService
        // instance.
        services.AddSingleton<DrawerService>();

        services.AddTransientPopup<ConfirmationPopup, ConfirmationPopupViewModel>();
        services.AddTransientPopup<QRCodePopup, QRCodePopupViewModel>();

        return services;
    }
}
