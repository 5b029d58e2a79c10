/*
 * Walks the user through location and then camera permission before leaving the start-up screen.
 * InitializeAsync checks location, and if it is not yet granted it resets spotty service mode and
 * asks for it. A location grant leads to the camera check, which asks for camera access only if it
 * is missing. Once both grant flags are true, a NeedsPermissions request picks the next page. The
 * Show* properties tell the view which prompt to display, and the relay commands let it retry a
 * request or open the system settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Core.Permissions;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace Pelrolia.Field.Base.ViewModels;

public partial class InitializeViewModel : ObservableObject
{
    [ObservableProperty]
    private bool showLocationPermission;

    [ObservableProperty]
    private bool showLocationDenied;

    [ObservableProperty]
    private bool showLocationOptions;

    [ObservableProperty]
    private bool showCameraPermission;

    private bool locationPermissionsGranted;
    private bool cameraPermissionsGranted;
    private readonly NavigationService navigation;
    private readonly ILogger<InitializeViewModel> logger;
    private readonly IMediator _mediator;
    private readonly IConnectivityService _connectivityService;

    public InitializeViewModel(
        NavigationService navigation,
        ILogger<InitializeViewModel> logger,
        IMediator mediator,
        IConnectivityService connectivityService
    )
    {
        this.navigation = navigation;
        this.logger = logger;
        _mediator = mediator;
        _connectivityService = connectivityService;
    }

    public async Task InitializeAsync()
    {
        // Only the when-in-use location level is checked, and the grant flag stored here is one of
        // the two that CompleteInitialization needs.
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        locationPermissionsGranted = PermissionStatus.Granted.Equals(status);

        if (!locationPermissionsGranted)
        {
            // Spotty service mode is reset only on this path, where location is not yet granted.
            _connectivityService.ResetSpottyServiceMode();
            await RequestLocationPermissionsAsync();
        }
        else
        {
            await CheckCameraPermissions();
        }
    }

    [RelayCommand]
    private async Task RequestLocationPermissionsAsync()
    {
        ShowLocationPermission = true;
        PermissionStatus status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        locationPermissionsGranted = PermissionStatus.Granted.Equals(status);
        // A Denied result shows the denied prompt. Any other non-Granted status shows the options
        // prompt. Granted clears all three location prompts and moves on to the camera.
        if (!locationPermissionsGranted && !PermissionStatus.Denied.Equals(status))
        {
            ShowLocationOptions = true;
        }
        else if (PermissionStatus.Denied.Equals(status))
        {
            ShowLocationDenied = true;
        }
        else
        {
            ShowLocationPermission = false;
            ShowLocationOptions = false;
            ShowLocationDenied = false;
            ShowCameraPermission = true;
            await CheckCameraPermissions();
        }
    }

    private async Task CheckCameraPermissions()
    {
        Task<PermissionStatus> camera = Permissions.CheckStatusAsync<Permissions.Camera>();
        cameraPermissionsGranted = camera.Result == PermissionStatus.Granted;
        if (!cameraPermissionsGranted)
        {
            await RequestCameraPermissionsAsync();
        }
        else
        {
            await CompleteInitialization();
        }
    }

    [RelayCommand]
    private async Task RequestCameraPermissionsAsync()
    {
        ShowCameraPermission = true;
        PermissionStatus status = await Permissions.RequestAsync<Permissions.Camera>();
        // Only Granted moves on. Any other result leaves the camera prompt showing, so the command
        // can be run again.
        cameraPermissionsGranted = status == PermissionStatus.Granted;
        if (cameraPermissionsGranted)
        {
            ShowCameraPermission = false;
            await CompleteInitialization();
        }
    }

    [RelayCommand]
    private async Task OpenSettingsAsync()
    {
        // Opens the app's page in system settings. No permission is checked again here after the
        // user comes back.
        AppInfo.ShowSettingsUI();
    }

    private async Task CompleteInitialization()
    {
        // If either flag is false, nothing happens and the user stays on the current page.
        if (locationPermissionsGranted && cameraPermissionsGranted)
        {
            // If the mediator answers true, the Permissions page is shown; if it answers false,
            // the Map page is shown.
            if (
                await _mediator.Send(
                    new NeedsPermissions.Request(),
                    CancellationToken.None
                )
            )
            {
                navigation.Navigate(PageDirectory.Permissions);
            }
            else
            {
                navigation.Navigate(PageDirectory.Map);
            }
        }
    }
}
