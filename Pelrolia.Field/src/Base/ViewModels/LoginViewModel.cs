/*
 * Runs the login screen. On load it initializes connectivity, and if a stored session exists it
 * checks access and goes to the NoAccess or Initialization page. A 401 from that check ends the
 * stale session and keeps the user on login. The start-session command resets the offline and
 * spotty modes, sends the user to the Offline page when there is no connection, and otherwise
 * starts a session through the mediator and applies the same access check. IsLoading is set around
 * each mediator path and cleared on each normal exit.
 */
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Profile;
using MediatR;
using Microsoft.Extensions.Logging;
using Refit;

namespace Pelrolia.Field.Base.ViewModels;

public partial class LoginViewModel : ObservableObject
{
    [ObservableProperty]
    private bool isLoading;
    private readonly IMediator _mediator;
    private readonly ICurrentSession _currentSession;
    private readonly IConnectivityService _connectivityService;
    private readonly ILogger<LoginViewModel> _logger;
    private readonly NavigationService _navigationService;

    public LoginViewModel(
        IMediator mediator,
        ICurrentSession currentSession,
        IConnectivityService connectivityService,
        ILogger<LoginViewModel> logger,
        NavigationService navigationService
    )
    {
        _mediator = mediator;
        _currentSession = currentSession;
        _connectivityService = connectivityService;
        _logger = logger;
        _navigationService = navigationService;
    }

    public async Task InitializeAsync()
    {
        IsLoading = true;
        // Connectivity is initialized before any session or access call is made.
        _connectivityService.Initialize();
        _logger.LogInformation("Viewing Login Page");

        // With no stored session, every check is skipped and only the loading flag is cleared, so
        // the login page waits for the user.
        if (await _currentSession.Get(CancellationToken.None) is not null)
        {
            // Only an ApiException with status 401 is caught here; any other failure leaves
            // InitializeAsync as an exception.
            try
            {
                if (
                    !await _mediator.Send(
                        new HasAccess.Request(),
                        CancellationToken.None
                    )
                )
                {
                    _navigationService.Navigate(PageDirectory.NoAccess);
                    IsLoading = false;
                    return;
                }

                _navigationService.Navigate(PageDirectory.Initialization);
            }
            catch (ApiException exception)
                when (exception.StatusCode == HttpStatusCode.Unauthorized)
            {
                _logger.LogWarning(exception, "Session is stale, need to refetch");
                // After the session ends, control falls through to clear IsLoading, leaving the
                // user on login to start a new session.
                await _mediator.Send(new EndSession.Command(), CancellationToken.None);
            }
        }

        IsLoading = false;
    }

    [RelayCommand]
    private async Task StartSessionAsync()
    {
        _logger.LogInformation("Starting Session");
        // Both modes are reset before IsConnected is asked, so each login attempt starts in
        // neither mode.
        _connectivityService.ResetOfflineMode();
        _connectivityService.ResetSpottyServiceMode();

        if (!_connectivityService.IsConnected())
        {
            _logger.LogInformation(
                "Trying to start session but offline, go to offline page"
            );
            _navigationService.Navigate(PageDirectory.Offline);
            return;
        }

        IsLoading = true;
        // A false result from StartSession keeps the user on login with loading cleared; no
        // message is shown from here.
        if (
            !await _mediator.Send(new StartSession.Command(), CancellationToken.None)
        )
        {
            IsLoading = false;
            return;
        }

        if (
            !await _mediator.Send(new HasAccess.Request(), CancellationToken.None)
        )
        {
            // Loading is cleared here too, as for a stored session without access.
            _navigationService.Navigate(PageDirectory.NoAccess);
            IsLoading = false;
            return;
        }
        // The destination is the same as for a stored session that has access.
        _navigationService.Navigate(PageDirectory.Initialization);
        IsLoading = false;
    }
}
