/*
 * Backs the settings screen. InitializeAsync loads the version text, the connectivity mode, the
 * profile, the companies and the selected areas through the mediator into observable properties
 * for the view. The commands act on shared state: the connectivity service flags, the Akavache
 * LocalMachine cache and the "Environment" preference. Changing environment, changing company and
 * a confirmed logout all end the session, invalidate and vacuum the local cache, and navigate to
 * the login page; the first two also start a new session before navigating. Picking a different
 * company through CurrentCompany runs ChangeCompany from the generated change hook.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Linq;
using Akavache;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Common.Confirmation;
using Pelrolia.Field.Core;
using Pelrolia.Field.Core.Apis.Areas.ViewModels;
using Pelrolia.Field.Core.Apis.Profile.Views;
using Pelrolia.Field.Core.Apis.Services;
using GetAreas = Pelrolia.Field.Core.Areas.GetAreas;
using Pelrolia.Field.Core.Authentication;
using EndSession = Pelrolia.Field.Core.Authentication.EndSession;
using StartSession = Pelrolia.Field.Core.Authentication.StartSession;
using Pelrolia.Field.Core.Connectivity;
using UploadLogFile = Pelrolia.Field.Core.Logs.UploadLogFile;
using GetCompanies = Pelrolia.Field.Core.Profile.GetCompanies;
using GetProfile = Pelrolia.Field.Core.Profile.GetProfile;
using SwitchCompany = Pelrolia.Field.Core.Profile.SwitchCompany;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Base.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    [ObservableProperty] private string appVersion;

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private string busyMessage;
    /// <summary>
    /// Mirrors the inverse of the connectivity service's forced offline flag and is read again
    /// after each command that resets or sets that flag.
    /// </summary>
    [ObservableProperty] private bool inOnlineMode;
    /// <summary>
    /// True only when more than one company is returned, so a single-company user gets no company
    /// picker.
    /// </summary>
    [ObservableProperty] private bool showInstances;

    [ObservableProperty] private bool showInternal;

    /// <summary>
    /// Derived from the "Environment" preference; ChangeEnvironment writes the current value back
    /// as "prod" or "dev".
    /// </summary>
    [ObservableProperty] private bool isProduction;
    [ObservableProperty] private ObservableCollection<ProfileCompanyItem>? companies;
    [ObservableProperty] private ObservableCollection<AreaView> areas;
    /// <summary>
    /// Every assignment, including the one in InitializeAsync, runs OnCurrentCompanyChanged.
    /// </summary>
    [ObservableProperty] private ProfileCompanyItem currentCompany;

    private readonly IMediator _mediator;
    private readonly ILogger<SettingsViewModel> _logger;
    private readonly IConnectivityService _connectivityService;
    private readonly NavigationService navigationService;
    private readonly IAuthenticationSettings _authenticationSettings;
    private readonly IPopupService _popupService;
    private readonly IServiceProvider _serviceProvider;

    public SettingsViewModel(
        IMediator mediator, 
        ILogger<SettingsViewModel> logger,
        NavigationService navigationService,
        IConnectivityService connectivityService,
        IAuthenticationSettings authenticationSettings,
        IPopupService popupService,
        IServiceProvider serviceProvider
    )
    {
        _mediator = mediator;
        _logger = logger;
        this.navigationService = navigationService;
        _connectivityService = connectivityService;
        _authenticationSettings = authenticationSettings;
        _popupService = popupService;
        _serviceProvider = serviceProvider;
        ShowInstances = false;
        // A missing preference counts as production, so a fresh install or one after
        // Preferences.Clear reads true.
        IsProduction = Preferences.Get("Environment", "prod") == "prod";
    }

    public async Task InitializeAsync()
    {
        _logger.LogInformation("Viewing Settings Page");
        try
        {
            AppVersion = $"Version: {AppInfo.VersionString} ({AppInfo.BuildString})";
            InOnlineMode = !_connectivityService.InForcedOfflineMode;
            
            // The profile is fetched first because CurrentCompany is matched against its
            // CompanyId.
            var profile = await _mediator.Send(new GetProfile.Request());
            
            var companiesResponse = await _mediator.Send(new GetCompanies.Request());
            // A null response or null Items gives an empty collection, so the Count and
            // FirstOrDefault calls below still run.
            Companies = new ObservableCollection<ProfileCompanyItem>(companiesResponse?.Items ?? []);
            // This matches the profile's own company, so the change hook sees equal ids and does
            // not switch; with no match the value is null and the hook also does nothing.
            CurrentCompany = Companies.FirstOrDefault(x => x.Id == profile.CompanyId);
            var areasData = await _mediator.Send(new GetAreas.Request());
            // Only areas flagged as selected are shown.
            Areas = new ObservableCollection<AreaView>(areasData.Where(x => x.IsSelected));
            ShowInstances = Companies.Count > 1;
            ShowInternal = profile.IsInternal;
        }
        catch (Exception e)
        {
            // Any failure leaves the properties as far as they were set, and the page still opens.
            _logger.LogError(e, "SETTINGS | INITIALIZE_EXCEPTION | Exception occurred during initialization.");
        }
    }
    
    [RelayCommand]
    public async Task GoBackAsync()
    {
        await navigationService.GetNavigation().PopAsync();
    }

    [RelayCommand]
    public async Task UploadLogs()
    {
        IsBusy = true;
        BusyMessage = "Uploading Logs";
        // Both modes are reset so the upload is attempted online; InOnlineMode is then re-read
        // from the service.
        _connectivityService.ResetSpottyServiceMode();
        _connectivityService.ResetOfflineMode();
        await _mediator.Send(new UploadLogFile.Command(false));
        InOnlineMode = !_connectivityService.InForcedOfflineMode;
        IsBusy = false;
    }

    [RelayCommand]
    private async Task RefreshCache()
    {
        IsBusy = true;
        BusyMessage = "Fetching Cache Data";
        _connectivityService.ResetSpottyServiceMode();
        _connectivityService.ResetOfflineMode();
        try
        {
            // A sync failure skips the cache invalidation and the map reload and goes straight to
            // the catch.
            await _connectivityService.Sync();
            var lastTasksCache = BlobCache.LocalMachine;
            try
            {
                // Removes only the "Last_Task" entry; a missing key is ignored because there is
                // nothing to remove.
                await lastTasksCache.Invalidate("Last_Task");
            }
            catch (KeyNotFoundException)
            {
            }
            await ReloadMap();
        }
        catch (Exception e)
        {
            // A failed sync or map reload (the map left for Permissions meanwhile) also ends the busy state.
            _logger.LogError(e, "SETTINGS | REFRESH_CACHE_EXCEPTION | Exception occurred during cache refresh.");
        }
        // Re-read after the resets and the sync so the toggle matches the service's flag.
        InOnlineMode = !_connectivityService.InForcedOfflineMode;
        IsBusy = false;
    }
    
    private async Task ReloadMap()
    {
        // Resolves the map view model from the container and reruns its initialization, so the map
        // is rebuilt after the sync.
        var mapPageViewModel = _serviceProvider.GetRequiredService<MapPageViewModel>();
        await mapPageViewModel.InitializeAsync();
    }

    [RelayCommand]
    private async Task ChangeEnvironment()
    {
        // Saves the current IsProduction value, then refreshes the authentication settings and the
        // API directory before the session is ended and restarted.
        Preferences.Set("Environment", IsProduction ? "prod" : "dev");
        Core.Bootstrapping.UpdateSettings(_serviceProvider.GetRequiredService<IAuthenticationSettings>());
        Core.Bootstrapping.UpdateApiDirectory(_serviceProvider.GetRequiredService<IApiDirectory>());
        await _mediator.Send(new EndSession.Command());
        await BlobCache.LocalMachine.InvalidateAll();
        await BlobCache.LocalMachine.Vacuum();
        await _mediator.Send(new StartSession.Command());
        navigationService.Navigate(PageDirectory.Login);
    }

    [RelayCommand]
    private async Task ChangeCompany(ProfileCompanyItem updatedCompany)
    {
        // A null selection only shows a short toast and changes nothing.
        if (updatedCompany is null)
        {
            await Toast.Make("There was an unknown error attempting to change companies", duration: ToastDuration.Short, 14)
                       .Show(CancellationToken.None);
        }
        else
        {
            // The company switch is sent before the session ends and the cache is wiped, so the
            // restarted session follows the switch.
            await _mediator.Send(new SwitchCompany.Command(updatedCompany.Id));
            await _mediator.Send(new EndSession.Command());
            await BlobCache.LocalMachine.InvalidateAll();
            await BlobCache.LocalMachine.Vacuum();
            await _mediator.Send(new StartSession.Command());
            navigationService.Navigate(PageDirectory.Login);
        }
    }

    [RelayCommand]
    void ToggleOnlineMode(bool value)
    {
        // For true, both offline modes are reset and Sync is started without awaiting, so the
        // command returns at once. For false, forced offline mode is set.
        InOnlineMode = value;
        if (InOnlineMode)
        {
            _connectivityService.ResetOfflineMode();
            _connectivityService.ResetSpottyServiceMode();
            _connectivityService.Sync();
        }
        else
        {
            _connectivityService.SetToOfflineMode();
        }
    }

    [RelayCommand]
    void GoToPermissions()
    {
        navigationService.Navigate(PageDirectory.Permissions);
    }

    [RelayCommand]
    private async Task Logout()
    {
        // The popup is configured in the callback; only an explicit true result logs out, while
        // false or null cancels.
        var popupResult = await _popupService.ShowPopupAsync<ConfirmationPopupViewModel>(viewModel =>
        {
            viewModel.Header = "Logout";
            viewModel.ContentText = "Are you sure you want to logout of the application, this will delete all the cached data on this device?";
            viewModel.ConfirmButtonText = "Yes, Logout & Delete Data";
            viewModel.CancelButtonText = "No, Cancel";
            viewModel.ConfirmationType = ConfirmationTypeEnum.DeleteData;
            viewModel.Icon = "\uE433";
            viewModel.SetStyle();
        });

        if (popupResult is true)
        {
            await _mediator.Send(new EndSession.Command());
            await BlobCache.LocalMachine.InvalidateAll();
            await BlobCache.LocalMachine.Vacuum();
            // Clearing preferences also removes "Environment", so the next construction sets
            // IsProduction to true.
            Preferences.Clear();
            navigationService.Navigate(PageDirectory.Login);
            // The browser is opened at the logout endpoint after the app has moved to the login
            // page.
            await Browser.OpenAsync(_authenticationSettings.LogoutEndpoint);
        }
    }

    async partial void OnCurrentCompanyChanged(ProfileCompanyItem value)
    {
        // The profile is fetched again for comparison. For example, with profile company 5,
        // picking company 7 calls ChangeCompany(7), while picking 5 or clearing to null does
        // nothing. The call is not awaited.
        var profile = await _mediator.Send(new GetProfile.Request());
        if (value is not null && profile.CompanyId != value.Id)
        {
            ChangeCompany(value).ConfigureAwait(false);
        }
    }
}
