/*
 * Backs the page shown when the signed-in company has no access, and lets the user pick another
 * company. InitializeAsync loads the profile and the company list, then selects the profile's
 * company. Because CurrentCompany is an observable property, each assignment runs
 * OnCurrentCompanyChanged. That handler fetches the profile again and calls ChangeCompany only
 * when the picked company differs from the profile's. ChangeCompany switches company, restarts the
 * session, wipes the local blob cache and preferences, and then opens Login.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Core.Apis.Profile.Views;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Base.ViewModels;

public partial class NoAccessViewModel : ObservableObject
{
    private readonly IMediator _mediator;
    private readonly NavigationService _navigationService;
    private readonly ILogger<NoAccessViewModel> _logger;

    #region BINDABLE PROPERTIES

    /// <summary>
    /// Filled by InitializeAsync; a null company response leaves it as an empty collection rather
    /// than null.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ProfileCompanyItem> companies;
    
    /// <summary>
    /// Every assignment, from code or the bound picker, runs OnCurrentCompanyChanged.
    /// </summary>
    [ObservableProperty]
    private ProfileCompanyItem currentCompany;

    #endregion

    public NoAccessViewModel(
        IMediator mediator,
        NavigationService navigationService,
        ILogger<NoAccessViewModel> logger)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _logger = logger;
    }

    public async Task InitializeAsync()
    {
        _logger.LogInformation("NO ACCESS | INITIALIZATION");
        
        var profile = await _mediator.Send(new Pelrolia.Field.Core.Profile.GetProfile.Request());
        
        var companyApiResponse = await _mediator.Send(new Pelrolia.Field.Core.Profile.GetCompanies.Request());

        _logger.LogInformation($"NO ACCESS | Company {profile.CompanyName} does not have access to application");
        
        Companies = new ObservableCollection<ProfileCompanyItem>(companyApiResponse?.Items ?? new List<ProfileCompanyItem>());

        // Because this picks the profile's own company, the change handler finds no difference and
        // does not switch. If no item matches, the selection is null.
        CurrentCompany = Companies.FirstOrDefault(x => x.Id == profile.CompanyId);
    }

    [RelayCommand]
    private async Task ChangeCompany(ProfileCompanyItem value)
    {
        // The switch reads CurrentCompany rather than the value argument, so a null selection is
        // stopped here with a toast.
        if (CurrentCompany is null)
        {
            await Toast.Make("There was an unknown error attempting to change companies")
                .Show();
            return;
        }

        // The company switch is sent before the session ends. The cache and preferences are
        // cleared before a new session starts, so nothing stored for the old company remains when
        // Login is shown.
        await _mediator.Send(new Pelrolia.Field.Core.Profile.SwitchCompany.Command(CurrentCompany.Id));
        await _mediator.Send(new Pelrolia.Field.Core.Authentication.EndSession.Command());
        
        await Akavache.BlobCache.LocalMachine.InvalidateAll();
        
        await Akavache.BlobCache.LocalMachine.Vacuum();
        
        Preferences.Clear();
        
        await _mediator.Send(new Pelrolia.Field.Core.Authentication.StartSession.Command());

        _navigationService.Navigate(PageDirectory.Login);
    }

    async partial void OnCurrentCompanyChanged(ProfileCompanyItem value)
    {
        var profile = await _mediator.Send(new Pelrolia.Field.Core.Profile.GetProfile.Request());
        
        if (value is not null && profile.CompanyId != value.Id)
        {
            _logger.LogInformation($"NO ACCESS | CHANGE COMPANY FROM {profile.CompanyName} ({profile.CompanyId}) to {value.Name} ({value.Id})");
            await ChangeCompany(value).ConfigureAwait(false);
        }
    }
}
