/*
 * Turns page keys from PageDirectory into MAUI pages resolved from the service provider and pushes
 * them onto the main page's navigation. Map, Permissions and Settings are reused when they are
 * already on the stack, by popping back to them. Other pages are resolved and pushed on each
 * request. Every stack change is queued to the main thread, so Navigate returns before navigation
 * happens. NavigateToContext turns a context-switch message into a Navigate call.
 */
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Common.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Base.Services;

public class NavigationService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<NavigationService> _logger;

    public NavigationService(IServiceProvider serviceProvider, ILogger<NavigationService> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public INavigation GetNavigation()
    {
        // Throws if there is no current application or main page, because the result is
        // dereferenced with no check.
        return Application.Current.MainPage!.Navigation;
    }

    /// <summary>
    /// Keys are compared by exact string equality, and an unmatched key does nothing. The id is
    /// read only for TaskDetails.
    /// </summary>
    public void Navigate(string page, Guid? id = null)
    {
        // Login pops to the root first, where the sign-in page is; it is pushed only onto another root.
        if (page == PageDirectory.Login)
        {
            ResetStack();

            // The pop to root is only queued at this point, but the root page stays the same after
            // popping, so checking the first page gives the same answer either way.
            if (GetNavigation().NavigationStack.FirstOrDefault() is not LoginPage)
            {
                var loginPage = _serviceProvider.GetRequiredService<LoginPage>();

                NavigateToPage(loginPage);
            }

            return;
        }

        if (page == PageDirectory.Map)
        {
            NavigateToStackedPage(typeof(MapPage));

            return;
        }

        if (page == PageDirectory.NoAccess)
        {
            var noAccessPage = _serviceProvider.GetRequiredService<NoAccess>();

            NavigateToPage(noAccessPage);

            return;
        }

        if (page == PageDirectory.Offline)
        {
            var offlinePage = _serviceProvider.GetRequiredService<Offline>();

            NavigateToPage(offlinePage);

            return;
        }

        if (page == PageDirectory.Initialization)
        {
            var initializePage = _serviceProvider.GetRequiredService<Initialize>();
            
            NavigateToPage(initializePage);

            return;
        }

        if (page == PageDirectory.Permissions)
        {
            NavigateToStackedPage(typeof(PermissionsPage));

            return;
        }

        if (page == PageDirectory.Settings)
        {
            NavigateToStackedPage(typeof(SettingsPage));

            return;
        }

        if (page == PageDirectory.TaskDetails)
        {
            var taskPage = _serviceProvider.GetRequiredService<TaskPage>();

            // A null id throws here for TaskDetails before anything is queued.
            taskPage.TaskId = id!.Value;

            NavigateToPage(taskPage);

            return;
        }
    }

    private void NavigateToStackedPage(Type pageType)
    {
        // this will check for an existing instance of the page in the nav stack and will take
        // us directly back to it.
        if (Application.Current.MainPage is NavigationPage navPage)
        {
            // Matches on the exact runtime type, so a subclass of the requested page does not
            // count as an existing instance.
            var existingPage = navPage.Navigation.NavigationStack
                .FirstOrDefault(p => p.GetType() == pageType);

            if (existingPage != null)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Pops without animation until the found page is on top. For example, with a
                    // stack of Login, Map, Task and Settings, a Map request pops Settings and then
                    // Task. If the page is already on top, nothing is popped.
                    while (navPage.Navigation.NavigationStack.LastOrDefault() != existingPage)
                        await navPage.PopAsync(false);
                });

                return;
            }

            // Reached only when the main page is a NavigationPage and has no instance of this
            // type. When the main page is something else, the request is dropped without logging.
            var contentPage = (Page)_serviceProvider?.GetRequiredService(pageType)!;

            NavigateToPage(contentPage);
        }
    }

    private void NavigateToPage(Page contentPage)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                await GetNavigation().PushAsync(contentPage);
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, because the caller has already returned
                // and cannot observe them.
                _logger.LogError(ex, $"There was an error attempting to navigate to page: {contentPage.Title}");
            }
        });
    }

    private void ResetStack()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                await GetNavigation().PopToRootAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "There was an error attempting to reset the stack");
            }
        });
    }

    public void NavigateToContext(SwitchContextEntity messageValue)
    {
        // Only the Task and Map contexts lead to navigation. Task carries the message's Id through
        // to the task page.
        switch (messageValue.Context)
        {
            case ContextType.Task:
                Navigate(PageDirectory.TaskDetails, messageValue.Id);
                break;
            case ContextType.Map:
                Navigate(PageDirectory.Map);
                break;
                default:
                    break;
        }
    }

}
