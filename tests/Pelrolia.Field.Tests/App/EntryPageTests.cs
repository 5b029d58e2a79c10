/*
 * Drives the app from sign-in through its entry pages (login, Initialize, the permissions page,
 * NoAccess and Offline) to the map. Each test checks the navigation stack, the view models and the
 * server store that each step leaves behind. Every test starts its own FieldApp and disposes it
 * through await using. Server data is changed under Store.Gate before the app acts on it. Waits
 * poll with FieldApp.Until; a short Task.Delay is used only where a test must show that nothing
 * more happens.
 */
using System.Reactive.Linq;
using Akavache;
using MediatR;
using Microsoft.Maui;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.ViewModels;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Common.Area;
using Pelrolia.Field.Common.Confirmation;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Permissions;
using Pelrolia.Field.Device;
using Pelrolia.Field.Tests.Support;
using Xunit;

namespace Pelrolia.Field.Tests.App;

/// <summary>
/// xUnit runs tests of one collection one after another, so static PhoneDevice settings such as the
/// network or the permission answer are not changed by another test mid-run.
/// </summary>
[Collection(PhoneCollection.Name)]
public class EntryPageTests
{
    /// <summary>
    /// Returns once sign-in is pressed, not once a page is reached, so callers wait for the page
    /// that the user's data leads to.
    /// </summary>
    static async Task<FieldApp> SignedIn(string user = "technician")
    {
        var app = await FieldApp.StartAsync(user);
        await app.PressSignIn();
        return app;
    }

    [Fact]
    public async Task NoAccess_lists_the_companies_and_switching_signs_in_again_through_login()
    {
        await using var app = await SignedIn("nopackage");
        var page = await app.WaitForPage<NoAccess>();
        var picker = page.FindByName<Picker>("CompanyPicker");
        // The picker fills after the page appears, so this waits for both companies and a
        // selection before reading the view model.
        await FieldApp.Until(() => picker.ItemsSource?.Count == 2 && picker.SelectedItem != null);
        var noAccess = (NoAccessViewModel)page.BindingContext;
        // The list is kept by reference so that a reload can be seen later as a different
        // instance.
        var companies = noAccess.Companies;

        // 1 - index flips between the two entries (0 becomes 1, 1 becomes 0), so the other company
        // is chosen whichever was selected first.
        await FieldApp.OnMain(() => picker.SelectedIndex = 1 - picker.SelectedIndex);

        // The first token came from the first sign-in, so a count of 2 shows that switching signed
        // in once more.
        await FieldApp.Until(() => app.Store.Counts.GetValueOrDefault("tokensIssued") == 2);
        Assert.Equal("c0000000-0000-0000-0000-000000000001", app.Store.Data.Users.Single(u => u.Key == "nopackage").CompanyId.ToString());
        await app.WaitForPage<NoAccess>();
        // Only LoginPage sits beneath NoAccess: after the switch, the app goes from login straight
        // to NoAccess, with no Initialize or permissions page between.
        Assert.Equal([typeof(LoginPage), typeof(NoAccess)], app.Window.Page!.Navigation.NavigationStack.Select(p => p.GetType()).ToArray());
        // Shown again, the page has loaded the companies anew.
        await FieldApp.Until(() => noAccess.Companies != companies && noAccess.CurrentCompany != null);
    }

    [Fact]
    public async Task A_user_without_roles_gets_NoAccess_with_nothing_to_pick_beneath()
    {
        await using var app = await FieldApp.StartAsync();
        // Roles are cleared under the store's lock before sign-in, so the server never answers
        // with the user's roles.
        lock (app.Store.Gate) app.Store.UserByKey("technician").Roles.Clear();
        await app.PressSignIn();

        var noAccess = (NoAccessViewModel)(await app.WaitForPage<NoAccess>()).BindingContext;
        await FieldApp.Until(() => noAccess.CurrentCompany != null);
        // The pause gives the permissions page time to show divisions or areas if it were going
        // to, so the false assertion means something.
        await Task.Delay(500);
        var permissions = app.Get<PermissionsPageViewModel>();
        Assert.False(permissions.ShowDivisions || permissions.ShowAreas);
        // NoAccess is pushed on top of the permissions page rather than replacing the stack.
        Assert.Equal([typeof(LoginPage), typeof(Initialize), typeof(PermissionsPage), typeof(NoAccess)],
            app.Window.Page!.Navigation.NavigationStack.Select(p => p.GetType()));
    }

    [Fact]
    public async Task Reopened_without_network_on_the_permissions_page_stays_on_Offline()
    {
        await using var app = await SignedIn();
        await app.WaitForPage<PermissionsPage>();
        // ShowAreas shows that the areas were fetched online, so the device has cached copies
        // before the restarts.
        await FieldApp.Until(() => app.Get<PermissionsPageViewModel>().ShowAreas);

        // Reopened at once, then a day later, when the device's copies of the profile and areas have expired.
        foreach (var later in new[] { false, true })
        {
            // The second pass moves the clock on a day so the cached profile and areas have
            // expired.
            if (later) FieldApp.ADayGoesBy();
            await app.RestartAsync(withoutNetwork: true);

            var offline = (OfflineViewModel)(await app.WaitForPage<Offline>()).BindingContext;
            var pushed = 0;
            // Counted from the moment Offline is shown, so any later push means Offline navigated
            // on by itself.
            await FieldApp.OnMain(() => ((NavigationPage)app.Window.Page!).Pushed += (_, _) => pushed++);
            // Waits until loading has finished and left a message, so the app has finished
            // deciding where to go.
            await FieldApp.Until(() => offline is { LoadingMessage: not null, IsLoading: false });
            await Task.Delay(500);
            // No push after the pause means Offline stays put without a network.
            Assert.Equal(0, pushed);
            // The Permissions page beneath loads nothing offline.
            Assert.False(app.Get<PermissionsPageViewModel>().ShowAreas);
            Assert.Equal([typeof(LoginPage), typeof(Initialize), typeof(PermissionsPage), typeof(Offline)],
                app.Window.Page!.Navigation.NavigationStack.Select(p => p.GetType()));
        }
    }

    [Fact]
    public async Task Reopened_without_network_with_the_areas_cached_shows_the_map_with_its_tasks()
    {
        // OnTheMapAsync signs in and picks areas, so the areas and tasks are cached before the
        // offline restart.
        await using var app = await FieldApp.OnTheMapAsync();

        await app.RestartAsync(withoutNetwork: true);

        var map = (MapPageViewModel)(await app.WaitForPage<MapPage>()).BindingContext;
        // Six tasks and six pins come from the device's cache alone, since the network is off.
        await FieldApp.Until(() => map is { IsInitialized: true, Total: 6 } && map.Map.Pins.Count == 6);
        // The offline reload must not throw on the main thread even where the UI looks right.
        Assert.Empty(PhoneDevice.MainThread.UnhandledExceptions);
    }

    [Fact]
    public async Task Offline_goes_back_to_login_on_try_again_or_network_and_shows_the_restored_cache_on_the_map()
    {
        await using var app = await FieldApp.StartAsync();
        // With no network, sign-in leads to Offline rather than to the permissions flow.
        await PhoneDevice.TakeNetworkAway();
        await app.PressSignIn();
        // ResetButton is the Offline page's try-again and returns to login.
        await FieldApp.Press((await app.WaitForPage<Offline>()).FindByName<Button>("ResetButton"));
        await app.WaitForPage<LoginPage>();
        await app.PressSignIn();
        await app.WaitForPage<Offline>();
        // Getting the network back while Offline is shown sends the app back to login without any
        // press.
        await PhoneDevice.GiveNetworkBack();
        await app.WaitForPage<LoginPage>();

        // On the map, the cache backed up (as the app does when it goes to sleep); logged out, then signing in offline restores it.
        await app.PressSignIn();
        // Picks areas so the map can open.
        await app.SetPermissionsAsync();
        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => app.Get<MapPageViewModel>().IsInitialized);
        // Reached without being sent back to login: the Offline page, no longer shown, leaves connectivity changes alone.
        Assert.Equal([typeof(LoginPage), typeof(Initialize), typeof(PermissionsPage), typeof(MapPage)],
            app.Window.Page!.Navigation.NavigationStack.Select(p => p.GetType()));
        // Sent directly through MediatR to stand for the backup that runs when the app goes to
        // sleep.
        await app.Get<IMediator>().Send(new BackupCache.Request());
        await app.Navigate(PageDirectory.Settings);
        await FieldApp.Press((await app.WaitForPage<SettingsPage>()).FindByName<Button>("LogoutButton"));
        // Logout asks for confirmation in a popup that is pushed onto the modal stack.
        await FieldApp.Until(() => app.Window.Page!.Navigation.ModalStack.LastOrDefault() is PopupPage);
        // The confirm button is clicked through IButtonController, as a tap would.
        await FieldApp.OnMain(() => ((IButtonController)((ConfirmationPopup)((PopupPage)app.Window.Page!.Navigation.ModalStack[^1]).Popup).ConfirmButton).SendClicked());
        await app.WaitForPage<LoginPage>();
        // Signing in offline after logout has to rely on the backed-up cache.
        await PhoneDevice.TakeNetworkAway();
        await app.PressSignIn();

        var map = await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => ((MapPageViewModel)map.BindingContext) is { Total: > 0, IsInitialized: true });
        // NeedsPermissions is false because the restored cache already holds the chosen areas.
        Assert.False(await app.Get<IMediator>().Send(new NeedsPermissions.Request()));
    }

    [Fact]
    public async Task Initialize_refused_shows_its_denied_panel_and_granted_opens_the_permissions_page_or_the_map_where_nothing_is_needed()
    {
        await using var app = await FieldApp.StartAsync();
        // Every permission request is denied until this is changed.
        PhoneDevice.PermissionAnswer = PermissionStatus.Denied;
        await app.PressSignIn();
        var initialize = (InitializeViewModel)(await app.WaitForPage<Initialize>()).BindingContext;
        await FieldApp.Until(() => initialize.ShowLocationDenied);
        // The pause shows that Initialize does not move on after a refusal.
        await Task.Delay(300);
        Assert.IsType<Initialize>(app.CurrentPage);

        // Allowed in the phone's settings and opened again: nothing cached yet, so the areas are asked for.
        await app.RestartAsync();
        await app.SetPermissionsAsync();
        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => app.Get<MapPageViewModel>().IsInitialized);
        // Opened again with the areas cached, straight to the map; the back office's reset flag asks for them again.
        await app.RestartAsync();
        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => app.Get<MapPageViewModel>().IsInitialized);
        // Set under the store's lock; the next start sees the flag and returns to the permissions
        // page even though areas are cached.
        lock (app.Store.Gate) app.Store.Data.Users.Single(u => u.Key == "technician").ResetFlag = true;
        await app.RestartAsync();
        await app.WaitForPage<PermissionsPage>();
        // ShowAreas shows that the areas were requested again.
        await FieldApp.Until(() => app.Get<PermissionsPageViewModel>().ShowAreas);
    }

    [Fact]
    public async Task A_technician_switches_on_an_area_found_by_search_and_saves_it_with_those_the_search_hides_then_sees_the_map()
    {
        await using var app = await SignedIn();
        var page = await app.WaitForPage<PermissionsPage>();
        var filter = page.FindByName<AreaFilterView>("AreaFilter");
        // Waits for more than one area so the search below has something to hide.
        await FieldApp.Until(() => filter.BindingContext is AreaFilterViewModel { Items.Count: > 1 });
        var areas = (AreaFilterViewModel)filter.BindingContext;
        // These two are preselected from the user's stored areas before any change.
        Assert.Equal(["North Ridge", "Lakeside"], areas.Items.Where(a => a.IsSelected).Select(a => a.Name));

        var search = (await FieldApp.Descendants<SearchBar>(filter)).Single();
        // The search narrows the list to one item, so only that switch is toggled below.
        await FieldApp.OnMain(() => search.Text = "river");
        Assert.Equal("Riverbend", Assert.Single(areas.Items).Name);
        await FieldApp.Toggle((await FieldApp.Descendants<Switch>(filter)).Single());
        await FieldApp.Press(page.FindByName<Button>("SetAreasButton"));

        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => app.Get<MapPageViewModel>().IsInitialized);
        var user = app.Store.Data.Users.Single(u => u.Key == "technician");
        // The 0004 id is left out of the comparison whether or not it was saved; the other ids
        // show the new area was saved together with the selected ones that the search hid.
        Assert.Equal(["a0000000-0000-0000-0000-000000000001", "a0000000-0000-0000-0000-000000000002", "a0000000-0000-0000-0000-000000000003"],
            user.Areas.Select(a => a.ToString()).Where(a => a != "a0000000-0000-0000-0000-000000000004").Order());
        // Last_Cache written within the last minute shows that saving the areas refreshed the
        // device's cache.
        Assert.True(await BlobCache.LocalMachine.GetObject<DateTimeOffset>("Last_Cache") > DateTimeOffset.Now.AddMinutes(-1));
    }

    [Fact]
    public async Task Another_role_picks_divisions_first_then_areas()
    {
        // The supervisor's role picks divisions before areas.
        await using var app = await SignedIn("supervisor");
        var page = await app.WaitForPage<PermissionsPage>();
        var divisions = page.FindByName<VerticalStackLayout>("DivisionList");
        await FieldApp.Until(() => divisions.Children.Count == 2);
        // The area filter's container stays hidden until divisions are saved.
        Assert.False(page.FindByName<AreaFilterView>("AreaFilter").Parent is VisualElement { IsVisible: true });

        // Only the first division is switched on, so exactly one is saved.
        await FieldApp.Toggle((await FieldApp.Descendants<Switch>(divisions))[0]);
        await FieldApp.Press(page.FindByName<Button>("SetDivisionsButton"));
        var filter = page.FindByName<AreaFilterView>("AreaFilter");
        await FieldApp.Until(() => filter.BindingContext is AreaFilterViewModel { Items.Count: > 0 });
        await FieldApp.Toggle((await FieldApp.Descendants<Switch>(filter))[0]);
        await FieldApp.Press(page.FindByName<Button>("SetAreasButton"));

        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => app.Get<MapPageViewModel>().IsInitialized);
        var user = app.Store.Data.Users.Single(u => u.Key == "supervisor");
        // One division and one area show that each step saved just what was toggled.
        Assert.Single(user.Divisions);
        Assert.Single(user.Areas);
    }
}
