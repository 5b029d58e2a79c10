// Stand-in for CommunityToolkit.Maui's Toast, IToast and ToastDuration. With no screen, a toast
// writes its message to the app's log (its ILoggerFactory), or to the console when it has none.
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast : IToast
    {
        readonly string text;
        readonly ToastDuration duration;

        Toast(string text, ToastDuration duration) { this.text = text; this.duration = duration; }

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new Toast(message, duration);

        public Task Show(CancellationToken token = default)
        {
            var services = Application.Current?.Windows.FirstOrDefault()?.Handler?.MauiContext?.Services
                ?? Application.Current?.Handler?.MauiContext?.Services ?? IPlatformApplication.Current?.Services;
            var logger = services?.GetService<ILoggerFactory>()?.CreateLogger("Toast");
            if (logger is null) Console.WriteLine($"Toast ({duration}): {text}");
            else logger.LogInformation("Toast ({Duration}): {Text}", duration, text);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    // The project imports this namespace (the app's TaskPage.xaml.cs) but calls nothing in it.
    static class NamespaceMarker { }
}
