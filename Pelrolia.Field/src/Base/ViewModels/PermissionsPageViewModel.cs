/*
 * Drives the permission selection screen. InitializeAsync checks connectivity, reloads the
 * profile, and routes by role either to an area picker or to a division picker, or away to the
 * offline, no-access or login pages. The Show flags choose which panel the view displays. Users
 * with the Mobile or Technician role go straight to areas. Others first save divisions through
 * SetDivisionsAsync, which then loads areas and switches the panel. SetAreasAsync saves the area
 * choice, clears the cache, marks the shared map view model for reloading and navigates to the
 * map.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Common.Area;
using Pelrolia.Field.Common.Division;
using Pelrolia.Field.Core.Apis.Areas.ViewModels;
using Pelrolia.Field.Core.Apis.Divisions.ViewModels;
using Pelrolia.Field.Core.Areas;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Divisions;
using Pelrolia.Field.Core.Logs;
using Pelrolia.Field.Core.Profile;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Base.ViewModels
{
    public partial class PermissionsPageViewModel : ObservableObject
    {
        /// <summary>
        /// Injected services. The mediator carries every profile, area, division, cache and log
        /// request made here.
        /// </summary>
        private readonly ILogger<PermissionsPageViewModel> _logger;
        private readonly IMediator _mediator;
        private readonly NavigationService _navigationService;
        private readonly IConnectivityService _connectivityService;

        /// <summary>
        /// The generated ShowAreas, ShowDivisions and ShowLoading properties decide which panel is
        /// visible, and InitializeAsync starts them all as false.
        /// </summary>
        [ObservableProperty] private bool showAreas;
        [ObservableProperty] private bool showDivisions;
        [ObservableProperty] private bool showLoading;
        [ObservableProperty] private string loadingMessage;
        /// <summary>
        /// Replaced with a new instance each time areas are fetched. SetAreasAsync calls
        /// UpdatePermissions on it, so it must be set before that command runs.
        /// </summary>
        [ObservableProperty] private AreaFilterViewModel areaControl;
        /// <summary>
        /// Set only in InitializeAsync's non-area branch, and SetDivisionsAsync depends on it being
        /// set.
        /// </summary>
        [ObservableProperty] private DivisionFilterViewModel divisionControl;
        /// <summary>
        /// Shared map view model whose IsInitialized flag is cleared just before navigating to the
        /// map.
        /// </summary>
        private readonly MapPageViewModel _mapPageViewModel;

        public PermissionsPageViewModel(ILogger<PermissionsPageViewModel> logger, IMediator mediator,
            NavigationService navigationService, IConnectivityService connectivityService,
            MapPageViewModel mapPageViewModel)
        {
            _logger = logger;
            _mediator = mediator;
            _navigationService = navigationService;
            _connectivityService = connectivityService;
            _mapPageViewModel = mapPageViewModel;
        }

        public async Task InitializeAsync()
        {
            // Hides every panel first, so a repeated call shows no earlier panel while the profile
            // loads.
            ShowLoading = false;
            ShowAreas = false;
            ShowDivisions = false;

            _logger.LogInformation("PERMISSIONS PAGE | INITIALIZE");
            try
            {
                // Offline users leave before any mediator request, so no profile or list fetch is
                // attempted.
                if (!_connectivityService.IsConnected())
                {
                    _logger.LogInformation(
                        "Trying to view launch page but offline, go to offline page");
                    _navigationService.Navigate(PageDirectory.Offline);
                    return;
                }
                //Reset offline mode status
                _connectivityService.ResetOfflineMode();
                _connectivityService.ResetSpottyServiceMode();

                //Get profile
                var profile = await _mediator.Send(new GetProfile.Request() { Reset = true });
                //See what permissions you have
                //If there aren't any permissions then kick up an error of no access.
                if (!profile.Roles.Any())
                {
                    // A profile with an empty role list grants nothing, so the user is sent to the
                    // no-access page.
                    _navigationService.Navigate(PageDirectory.NoAccess);
                    return;
                }
                //else see what kind of model we need to show
                //If mobile or technician, then show area list, otherwise show divisions list
                if (profile.Roles.Contains("Mobile") || profile.Roles.Contains("Technician"))
                {
                    var areas = await _mediator.Send(new GetAreas.Request());
                    // An empty area list is handled the same way as having no roles.
                    if (areas.Count == 0)
                    {
                        _navigationService.Navigate(PageDirectory.NoAccess);
                        return;
                    }

                    AreaControl = new AreaFilterViewModel(_mediator, areas);
                    ShowAreas = true;
                }
                else
                {
                    var divisions = await _mediator.Send(new GetDivisions.Request { Reset = true });
                    if (divisions.Count == 0)
                    {
                        _navigationService.Navigate(PageDirectory.NoAccess);
                    }

                    DivisionControl = new DivisionFilterViewModel(_mediator, divisions);
                    ShowDivisions = true;
                }
            }
            catch (Exception e)
            {
                // Any failure in the sequence, including the profile fetch, ends at the login page
                // instead of propagating to the caller.
                _logger.LogError(e,
                    "PERMISSION PAGE | There was an error showing launch screen");
                _navigationService.Navigate(PageDirectory.Login);
            }
        }

        /// <summary>
        /// The toolkit generates a bindable SetDivisionsCommand from this method.
        /// </summary>
        [RelayCommand]
        public async Task SetDivisionsAsync()
        {
            try
            {
                ShowLoading = true;
                LoadingMessage = "Setting Divisions...";
                await DivisionControl.UpdatePermissions();
                // Areas are requested with Reset set, and only after the division permissions have
                // been saved.
                var areas = await _mediator.Send(new GetAreas.Request { Reset = true });
                if (areas.Count == 0)
                {
                    _navigationService.Navigate(PageDirectory.NoAccess);
                    return;
                }

                // Switching from the division panel to the area panel keeps the user on this page
                // to run SetAreasAsync next.
                AreaControl = new AreaFilterViewModel(_mediator, areas);
                ShowDivisions = false;
                ShowAreas = true;
                ShowLoading = false;
            }
            catch (Exception e)
            {
                _logger.LogError(e,"There was an error setting divisions");
                // Sends the log upload command with false, then rethrows so the caller still
                // receives the original exception.
                await _mediator.Send(new UploadLogFile.Command(false));
                throw;
            }
        }

        [RelayCommand]
        public async Task SetAreasAsync()
        {
            try
            {
                ShowLoading = true;
                LoadingMessage = "Setting Areas...";
                await AreaControl.UpdatePermissions();
                LoadingMessage = "Updating Cache...";
                // The cache is cleared only after the area permissions have been saved.
                await _mediator.Send(new ResetCache.Request());
                // The map page loads again when it is shown: it may have been taken off the stack
                // to reach this page, and its drawer cannot move off the window.
                _mapPageViewModel.IsInitialized = false;
                LoadingMessage = "Ready!";
                _navigationService.Navigate(PageDirectory.Map);
            }
            catch (Exception e)
            {
                _logger.LogError(e,"There was an error setting areas");
                await _mediator.Send(new UploadLogFile.Command(false));
                throw;
            }
        }
    }
}
