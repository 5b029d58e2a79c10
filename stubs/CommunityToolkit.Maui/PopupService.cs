// Stand-in for CommunityToolkit.Maui's IPopupService, its PopupService, AddTransientPopup and
// UseMauiCommunityToolkit. A popup is shown by pushing a modal PopupPage onto the current window's
// navigation and popping it when the popup closes.
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui.Core
{
    public interface IPopupService
    {
        Task<object?> ShowPopupAsync<TViewModel>(CancellationToken token = default) where TViewModel : notnull;
        Task<object?> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting, CancellationToken token = default) where TViewModel : notnull;
    }
}

namespace CommunityToolkit.Maui
{
    sealed record PopupRegistration(Type ViewModel, Type View);

    sealed class PopupService(IServiceProvider services, IEnumerable<PopupRegistration> registrations) : IPopupService
    {
        public Task<object?> ShowPopupAsync<TViewModel>(CancellationToken token = default) where TViewModel : notnull
            => ShowPopupAsync<TViewModel>(_ => { }, token);

        public async Task<object?> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting, CancellationToken token = default) where TViewModel : notnull
        {
            if (token.IsCancellationRequested) return null;
            var view = registrations.LastOrDefault(r => r.ViewModel == typeof(TViewModel))?.View
                ?? throw new InvalidOperationException($"No popup is registered for {typeof(TViewModel)}: call AddTransientPopup.");
            var popup = (Popup)services.GetRequiredService(view);
            // A popup that takes its view model in its constructor has made it its BindingContext already.
            if (popup.BindingContext is not TViewModel viewModel)
                popup.BindingContext = viewModel = services.GetRequiredService<TViewModel>();
            onPresenting(viewModel);

            var navigation = Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation
                ?? throw new InvalidOperationException("There is no window page to show a popup on.");
            var page = new PopupPage(popup);
            var closed = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            popup.Dismiss = async result =>
            {
                popup.Dismiss = null;
                if (navigation.ModalStack.LastOrDefault() == page) await navigation.PopModalAsync(false);
                closed.TrySetResult(result);
            };
            // On the phone the popup is drawn over the page, which neither disappears nor appears again as it
            // does under a modal page: the page below is kept as shown while the popup is pushed and popped.
            var below = navigation.ModalStack.LastOrDefault() ?? Application.Current!.Windows[0].Page!;
            var shown = typeof(Page).GetField("_hasAppeared", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
            var wasShown = shown.GetValue(below);
            shown.SetValue(below, false);
            await navigation.PushModalAsync(page, false);
            shown.SetValue(below, wasShown);
            using (token.Register(() => page.Dispatcher.Dispatch(() => _ = popup.CloseAsync(null))))
                return await closed.Task;
        }
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>Registers a popup view and its view model, both transient.</summary>
        public static IServiceCollection AddTransientPopup<TPopupView, TPopupViewModel>(this IServiceCollection services)
            where TPopupView : Popup where TPopupViewModel : class
        {
            services.TryAddSingleton<IPopupService, PopupService>();
            services.AddSingleton(new PopupRegistration(typeof(TPopupViewModel), typeof(TPopupView)));
            services.AddTransient<TPopupView>();
            services.AddTransient<TPopupViewModel>();
            return services;
        }
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
        {
            builder.Services.TryAddSingleton<IPopupService, PopupService>();
            return builder;
        }
    }
}
