/*
 * Backs the page shown when the app is offline with no data, and tries to recover. InitializeAsync
 * restores the cache through the mediator. It moves to the Map page only when the restore succeeds
 * and the local blob cache holds keys. Otherwise the page stays. The user leaves through
 * ResetAsync, which clears the offline and spotty-service modes before going to Login, or through
 * a real network change caught by the subscribed handler.
 */
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Core.Connectivity;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Base.ViewModels;

public partial class OfflineViewModel : ObservableObject
{
    private readonly ILogger<OfflineViewModel> _logger;
    private readonly NavigationService _navigationService;
    private readonly IConnectivityService _connectivityService;
    private readonly IMediator _mediator;

    #region BINDABLE PROPERTIES

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private string loadingMessage;
    
    #endregion
    

    public OfflineViewModel(
        ILogger<OfflineViewModel> logger,
        NavigationService navigationService,
        IConnectivityService connectivityService,
        IMediator mediator)
    {
        _logger = logger;
        _navigationService = navigationService;
        _connectivityService = connectivityService;
        _mediator = mediator;

        // Removing the handler before adding it keeps this instance's handler from being attached
        // to the service twice.
        connectivityService.ConnectivityChanged -= ConnectivityServiceOnConnectivityChanged;
        connectivityService.ConnectivityChanged += ConnectivityServiceOnConnectivityChanged;
    } 
    
    [RelayCommand]
    private async Task ResetAsync()
    {
        // Both modes are cleared before Login is shown, so it starts with neither mode set.
        _connectivityService.ResetOfflineMode();
        _connectivityService.ResetSpottyServiceMode();

        _navigationService.Navigate(PageDirectory.Login);
    }

    /// <summary>
    /// While the Offline page is shown, a change of the network goes to login, whichever way it
    /// changed; the app's own mode changes (raised with empty args) leave it.
    /// </summary>
    private void ConnectivityServiceOnConnectivityChanged(object? sender, EventArgs e)
    {
        if (e is not ConnectivityChangedEventArgs) return;

        // The page shown is looked at on the main thread, where pages are pushed and popped.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_navigationService.GetNavigation().NavigationStack.LastOrDefault() is Offline)
                _navigationService.Navigate(PageDirectory.Login);
        });
    }

    public async Task InitializeAsync()
    {
        _logger.LogInformation("**OFFLINE: Viewing Offline Page with NO DATA");
        
        IsLoading = true;
        LoadingMessage = "Attempting To Restore Cache...";

        var restored = await _mediator.Send(new Pelrolia.Field.Core.Cache.RestoreCache.Request());
        var keys = await Akavache.BlobCache.LocalMachine.GetAllKeys();
        // Keys are counted after the restore, so an empty cache keeps the user off the Map page
        // even when the restore reports success.
        var hasKeys = keys.ToList().Count > 0;
        
        _logger.LogInformation($"**OFFLINE: backup restored: {restored}, has keys: {hasKeys}, keys: {string.Join(", ", keys)}");
        
        if (restored && hasKeys)
        {
            _navigationService.Navigate(PageDirectory.Map);
        }

        // Runs on every path, so the loading indicator also clears when the page stays put.
        IsLoading = false;
    }
}
