/*
 * Tests the settings page end to end. Each test signs in, lands on the map, goes to Settings, and
 * then presses named buttons or flips switches on the live page. It checks the results on the view
 * models, the navigation stack, Preferences, the device's Akavache cache and the server's Store.
 * OnSettings is the shared way in and returns only once the view model has its areas, so no test
 * acts on a half-loaded page. Every read of Store is made under Store.Gate. The PhoneCollection
 * attribute puts these tests in one xUnit collection, so they do not run in parallel with each
 * other.
 */
using System.Reactive.Linq;
using System.Text;
using Akavache;
using CommunityToolkit.Maui.Views;
using MediatR;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.ViewModels;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Common.Confirmation;
using Pelrolia.Field.Core.Apis.Services;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Connectivity;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using Pelrolia.Field.Tests.Support;
using Xunit;

namespace Pelrolia.Field.Tests.App;

/// <summary>The settings page's jobs, opened over the map as the map's Settings button does.</summary>
[Collection(PhoneCollection.Name)]
public class SettingsPageTests
{
    /// <summary>
    /// Areas is filled after the page appears, so this waits for it to be non-null. Without that
    /// wait, checks on the area list or the company picker would race the load. The user key
    /// defaults to technician; tests that need the internal controls pass supervisor.
    /// </summary>
    static async Task<(FieldApp App, SettingsPage Page, SettingsViewModel Settings)> OnSettings(string user = "technician")
    {
        var app = await FieldApp.OnTheMapAsync(user);
        await app.Navigate(PageDirectory.Settings);
        var page = await app.WaitForPage<SettingsPage>();
        var settings = (SettingsViewModel)page.BindingContext;
        await FieldApp.Until(() => settings.Areas != null);
        return (app, page, settings);
    }

    /// <summary>
    /// GetValueOrDefault gives 0 for a counter the server has never incremented, so a check such as
    /// Count == 1 also works before the first upload.
    /// </summary>
    static int Count(FieldApp app, string what)
    {
        lock (app.Store.Gate) return app.Store.Counts.GetValueOrDefault(what);
    }

    /// <summary>
    /// Gives the page types on the root NavigationPage's stack, root first, so a test can compare a
    /// whole stack with SequenceEqual. The cast throws if the window's page is not a
    /// NavigationPage.
    /// </summary>
    static Type[] Stack(FieldApp app) => ((NavigationPage)app.Window.Page).Navigation.NavigationStack.Select(p => p.GetType()).ToArray();

    /// <summary>
    /// Sets ISwitch.IsOn on the main thread. IsOn is the property a platform handler sets when the
    /// user flips a switch.
    /// </summary>
    static Task Toggle(Switch sw, bool on) => FieldApp.OnMain(() => ((ISwitch)sw).IsOn = on);

    /// <summary>
    /// Looks the button up by its name in the page's name scope, then presses it through FieldApp.
    /// </summary>
    static Task Press(SettingsPage page, string button) => FieldApp.Press(page.FindByName<Button>(button));

    [Fact]
    public async Task Shows_the_version_the_companies_picker_and_the_selected_areas_and_Back_returns_to_the_map()
    {
        var (app, page, _) = await OnSettings();
        await using var _ = app;
        var picker = page.FindByName<Picker>("CompanyPicker");

        // The label text is matched exactly, including the build number in brackets.
        Assert.Equal("Version: 1.0.0 (1)", page.FindByName<Label>("VersionLabel").Text);
        Assert.Equal(2, picker.ItemsSource.Count);
        // The picker's container becomes visible only after the companies arrive, so the test
        // waits on the parent rather than on the picker itself.
        await FieldApp.Until(() => ((VisualElement)picker.Parent).IsVisible);
        // The labels are read on the main thread because they are UI children. Assert.Equal
        // compares in order, so the areas must be listed in this order.
        Assert.Equal(["North Ridge", "Lakeside"], await PhoneDevice.MainThread.RunAsync(() =>
            page.FindByName<Layout>("AreaList").Children.OfType<Label>().Select(l => l.Text).ToArray()));

        await Press(page, "BackButton");
        await app.WaitForPage<MapPage>();
    }

    [Fact]
    public async Task Upload_logs_sends_the_log_file_to_the_server_and_takes_the_app_online()
    {
        var (app, page, settings) = await OnSettings();
        await using var __ = app;
        var online = page.FindByName<Switch>("OnlineSwitch");
        // The app is taken offline first, so the test can show that uploading the logs also brings
        // it back online.
        await Toggle(online, false);

        await Press(page, "UploadLogsButton");

        // logEntries counts the uploads the server has received; exactly 1 means a single upload.
        await FieldApp.Until(() => Count(app, "logEntries") == 1);
        // Connectivity and the switch are checked only once the busy state ends, after the upload
        // has finished its work.
        await FieldApp.Until(() => !settings.IsBusy);
        Assert.True(app.Get<IConnectivityService>().IsConnected());
        Assert.True(online.IsToggled);
        // The first upload is stored as logEntry-1. Its UTF-8 text must hold the line logged when
        // the settings page was viewed.
        lock (app.Store.Gate)
            Assert.Contains("Viewing Settings Page", Encoding.UTF8.GetString(app.Store.Files["logEntry-1"].Bytes));
    }

    [Fact]
    public async Task Refresh_cache_fetches_the_server_data_again_and_reloads_the_map()
    {
        var (app, page, settings) = await OnSettings();
        await using var _ = app;
        // The server's first task is renamed without the app knowing, so the new name can reach
        // the map only through a real refetch.
        lock (app.Store.Gate) app.Store.Data.Tasks[0].Title = "Inspect NR-1001 again";

        await Press(page, "RefreshCacheButton");

        var map = app.Get<MapPageViewModel>();
        // Both conditions are needed: the map must show the renamed task and the settings page
        // must have left its busy state.
        await FieldApp.Until(() => !settings.IsBusy && map.Tasks.Any(t => t.Name == "Inspect NR-1001 again"));
    }

    [Fact]
    public async Task Refresh_cache_ending_after_the_areas_were_opened_ends_the_busy_state()
    {
        var (app, page, settings) = await OnSettings();
        await using var _ = app;
        // This timestamp is taken before the refresh so that SyncedSince can recognise a sync that
        // finished after it.
        var back = DateTimeOffset.Now;

        // The server answers only once the user has gone on to change the areas.
        using (app.HoldServer())
        {
            // HoldServer keeps the answer back until the using block is left. The refresh is
            // therefore still pending when the user opens the permissions page, and its answer
            // arrives with Settings no longer on top.
            await Press(page, "RefreshCacheButton");
            await Press(page, "PermissionsButton");
            await app.WaitForPage<PermissionsPage>();
        }

        // IsBusy must still drop to false, even though the page that started the refresh is no
        // longer shown.
        await FieldApp.Until(() => app.SyncedSince(back) && !settings.IsBusy);
        // Any exception caught by the main-thread dispatcher while the late answer was handled
        // fails the test.
        Assert.Empty(PhoneDevice.MainThread.UnhandledExceptions);
        // The permissions page is still open; finishing it is what leads on to the map.
        await app.SetPermissionsAsync();
        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => app.Get<MapPageViewModel>().IsInitialized);
    }

    [Fact]
    public async Task Change_environment_stores_it_rebuilds_the_endpoints_and_signs_in_again_through_login()
    {
        var (app, page, settings) = await OnSettings("supervisor");
        await using var _ = app;
        // The environment controls appear only for internal users, and the flag is set
        // asynchronously, so the test waits for it.
        await FieldApp.Until(() => settings.ShowInternal);
        // The server is also found by another name: rebuilt endpoints take it from the settings.
        var moved = app.Server.Address().Replace("127.0.0.1", "localhost");
        Preferences.Set("IdentityUrl", moved);
        Preferences.Set("GatewayUrl", moved);

        // Turning production off selects the dev environment.
        await Toggle(page.FindByName<Switch>("ProductionSwitch"), false);
        await Press(page, "ChangeEnvironmentButton");

        // The second token comes from signing in again after the change; the first came from the
        // initial sign-in.
        await FieldApp.Until(() => Count(app, "tokensIssued") == 2);
        // The fallback "prod" would come back only if no Environment value had been stored.
        Assert.Equal("dev", Preferences.Get("Environment", "prod"));
        Assert.Equal("localhost", app.Get<IApiDirectory>().TaskApiUrl.Host);
        Assert.Equal("localhost", app.Get<IAuthenticationSettings>().TokenEndpoint.Host);
        // Login sits at the root with Initialize and Permissions pushed over it, so the old stack
        // was replaced rather than a page added to it.
        await FieldApp.Until(() => Stack(app).SequenceEqual([typeof(LoginPage), typeof(Initialize), typeof(PermissionsPage)]));
        await app.SetPermissionsAsync();
        await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => app.Get<MapPageViewModel>() is { IsInitialized: true } map
            && map.Tasks.Select(t => t.Name).SequenceEqual(["Inspect NR-1001", "Visit Ridge Yard", "Tag NR-1002"]));
    }

    [Fact]
    public async Task Picking_another_company_switches_to_it_and_signs_in_again_through_login()
    {
        var (app, page, _) = await OnSettings();
        await using var __ = app;
        var picker = page.FindByName<Picker>("CompanyPicker");

        // Selecting the company by its item text, on the main thread, changes the picker's
        // selection, and that change is what starts the switch.
        await FieldApp.OnMain(() => picker.SelectedIndex = picker.Items.IndexOf("Copperleaf Utilities"));

        await FieldApp.Until(() => Count(app, "tokensIssued") == 2);
        // The server now holds the picked company's id for the technician.
        lock (app.Store.Gate) Assert.Equal(Guid.Parse("c0000000-0000-0000-0000-000000000002"), app.Store.UserByKey("technician").CompanyId);
        await FieldApp.Until(() => Stack(app).SequenceEqual([typeof(LoginPage), typeof(Initialize), typeof(PermissionsPage)]));
        await app.SetPermissionsAsync();
        await app.WaitForPage<MapPage>();
        // After signing in again, the map lists only that company's single task.
        await FieldApp.Until(() => app.Get<MapPageViewModel>().Tasks.Select(t => t.Name).SequenceEqual(["Visit Old Town Plant"]));
    }

    [Fact]
    public async Task Offline_mode_takes_the_app_offline_and_back_on_it_syncs()
    {
        var (app, page, _) = await OnSettings();
        await using var __ = app;
        var online = page.FindByName<Switch>("OnlineSwitch");
        var map = app.Get<MapPageViewModel>();

        // The change applies at once: right after the toggle, connectivity reports offline and so
        // does the map.
        await Toggle(online, false);
        Assert.False(app.Get<IConnectivityService>().IsConnected());
        Assert.True(map.IsOffline);

        // Marks the time before going back online, so the sync triggered by the switch can be
        // recognised.
        var back = DateTimeOffset.Now;
        await Toggle(online, true);
        Assert.False(map.IsOffline);
        // SyncAndResetData sends the log among the rest.
        await FieldApp.Until(() => Count(app, "logEntries") == 1);
        await FieldApp.Until(() => app.SyncedSince(back));
    }

    [Fact]
    public async Task Change_areas_opens_the_permissions_page_which_offers_the_areas_of_the_divisions_just_set()
    {
        var (app, page, _) = await OnSettings("supervisor");
        await using var __ = app;

        await Press(page, "PermissionsButton");

        // The view model shows divisions first and areas only after the divisions are set.
        var permissions = await app.WaitForPage<PermissionsPage>();
        var viewModel = (PermissionsPageViewModel)permissions.BindingContext;
        await FieldApp.Until(() => viewModel.ShowDivisions);
        var divisions = await FieldApp.Descendants<Switch>(permissions.FindByName<VerticalStackLayout>("DivisionList"));
        // Turns the first division off and the second on, so the areas offered must change to
        // those of the second division.
        await Toggle(divisions[0], false);
        await Toggle(divisions[1], true);
        await FieldApp.Press(permissions.FindByName<Button>("SetDivisionsButton"));
        await FieldApp.Until(() => viewModel.ShowAreas);
        // The areas now offered must come from the divisions just set.
        Assert.Equal(["Riverbend", "Airport Flats"], viewModel.AreaControl.Items.Select(a => a.Name));
    }

    [Fact]
    public async Task Logout_after_the_confirmation_ends_the_session_clears_the_device_shows_login_and_opens_the_logout_page()
    {
        var (app, page, _) = await OnSettings();
        await using var __ = app;
        var modals = app.Window.Page!.Navigation.ModalStack;
        var session = app.Get<ICurrentSession>();
        // The expected browser URI is the server's account logout page.
        var logoutPage = new Uri(app.Server.Address() + "/account/logout");

        // The first pass cancels and the second confirms. Ending with a single browser URI shows
        // that the cancel did nothing.
        foreach (var confirm in new[] { false, true })
        {
            await Press(page, "LogoutButton");
            await FieldApp.Until(() => modals.LastOrDefault() is PopupPage { Popup: ConfirmationPopup });
            var popup = (ConfirmationPopup)((PopupPage)modals[^1]).Popup;
            // SendClicked through IButtonController raises the button's click as a tap would.
            await FieldApp.OnMain(() => ((IButtonController)(confirm ? popup.ConfirmButton : popup.CancelButton)).SendClicked());
            await FieldApp.Until(() => modals.Count == 0);
        }
        await FieldApp.Until(() => PhoneDevice.OpenedBrowserUris.Count > 0);

        Assert.Equal([logoutPage], PhoneDevice.OpenedBrowserUris);
        Assert.Equal([typeof(LoginPage)], Stack(app));
        // After logout, no session is stored, the local cache has no keys left and GatewayUrl has
        // been removed from Preferences.
        Assert.Null(await session.Get(default));
        Assert.Empty(await BlobCache.LocalMachine.GetAllKeys());
        Assert.False(Preferences.ContainsKey("GatewayUrl"));
    }
}
