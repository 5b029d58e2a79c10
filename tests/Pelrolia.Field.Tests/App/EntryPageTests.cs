using System.Reactive.Linq;
using Akavache;
using MediatR;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Pelrolia.Field.Base.Services;
using Pelrolia.Field.Base.Views;
using Pelrolia.Field.Common.Area;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Permissions;
using Pelrolia.Field.Device;
using Pelrolia.Field.Tests.Support;
using Xunit;

namespace Pelrolia.Field.Tests.App;

[Collection(PhoneCollection.Name)]
public class EntryPageTests
{
    static async Task<FieldApp> SignedIn(string user = "technician")
    {
        var app = await FieldApp.StartAsync(user);
        await app.PressSignIn();
        return app;
    }

    static Task Toggle(Switch sw) => FieldApp.OnMain(() => ((ISwitch)sw).IsOn = !sw.IsToggled);

    [Fact]
    public async Task NoAccess_lists_the_companies_and_switching_signs_in_again_through_login()
    {
        await using var app = await SignedIn("nopackage");
        var page = await app.WaitForPage<NoAccess>();
        var picker = page.FindByName<Picker>("CompanyPicker");
        await FieldApp.Until(() => picker.ItemsSource?.Count == 2 && picker.SelectedItem != null);

        await FieldApp.OnMain(() => picker.SelectedIndex = 1 - picker.SelectedIndex);

        await FieldApp.Until(() => app.Store.Counts.GetValueOrDefault("tokensIssued") == 2);
        Assert.Equal("c0000000-0000-0000-0000-000000000001", app.Store.Data.Users.Single(u => u.Key == "nopackage").CompanyId.ToString());
        await app.WaitForPage<NoAccess>();
        Assert.IsType<LoginPage>(((NavigationPage)app.Window.Page).RootPage);
    }

    [Fact]
    public async Task Offline_goes_back_to_login_on_reset_or_network_and_shows_the_restored_cache_on_the_map()
    {
        await using var app = await SignedIn();
        await app.WaitForPage<Initialize>();
        var stack = ((NavigationPage)app.Window.Page).Navigation.NavigationStack;
        await PhoneDevice.TakeNetworkAway();

        // Back at login, the stored session goes on to Initialize again.
        await app.Navigate(PageDirectory.Offline);
        await FieldApp.Press((await app.WaitForPage<Offline>()).FindByName<Button>("ResetButton"));
        await FieldApp.Until(() => stack.Count == 2 && stack[1] is Initialize);
        await app.Navigate(PageDirectory.Offline);
        await app.WaitForPage<Offline>();
        await PhoneDevice.GiveNetworkBack();
        await FieldApp.Until(() => stack.Count == 2 && stack[1] is Initialize);

        var mediator = app.Get<IMediator>();
        await mediator.Send(new ResetCache.Request());
        await mediator.Send(new BackupCache.Request());
        await BlobCache.LocalMachine.InvalidateAll();
        await PhoneDevice.TakeNetworkAway();
        await app.Navigate(PageDirectory.Offline);

        var map = await app.WaitForPage<MapPage>();
        await FieldApp.Until(() => ((Base.ViewModels.MapPageViewModel)map.BindingContext).Total > 0);
    }

    [Fact]
    public async Task Initialize_survives_its_permission_checks_and_NeedsPermissions_picks_the_next_page()
    {
        await using var app = await SignedIn();
        await app.WaitForPage<Initialize>();
        // The OS permission checks cannot be answered without a phone: the failure reaches the main loop, which goes on.
        await FieldApp.Until(() => PhoneDevice.MainThread.UnhandledExceptions.Count > 0);

        var mediator = app.Get<IMediator>();
        Assert.True(await mediator.Send(new NeedsPermissions.Request()));
        await mediator.Send(new ResetCache.Request());
        Assert.False(await mediator.Send(new NeedsPermissions.Request()));
        lock (app.Store.Gate) app.Store.Data.Users.Single(u => u.Key == "technician").ResetFlag = true;
        Assert.True(await mediator.Send(new NeedsPermissions.Request()));
    }

    [Fact]
    public async Task A_technician_picks_areas_searched_and_saved_then_sees_the_map()
    {
        await using var app = await SignedIn();
        await app.WaitForPage<Initialize>();
        await app.Navigate(PageDirectory.Permissions);
        var page = await app.WaitForPage<PermissionsPage>();
        var filter = page.FindByName<AreaFilterView>("AreaFilter");
        await FieldApp.Until(() => filter.BindingContext is AreaFilterViewModel { Items.Count: > 1 });
        var areas = (AreaFilterViewModel)filter.BindingContext;

        var search = (await Descendants<SearchBar>(filter)).Single();
        await FieldApp.OnMain(() => search.Text = "lake");
        Assert.Equal("Lakeside", Assert.Single(areas.Items).Name);
        await FieldApp.OnMain(() => search.Text = "");
        Assert.True(areas.Items.Count > 1);
        await Toggle((await Descendants<Switch>(filter))[areas.Items.ToList().FindIndex(a => a.Name == "Lakeside")]);
        await FieldApp.Press(page.FindByName<Button>("SetAreasButton"));

        await app.WaitForPage<MapPage>();
        var user = app.Store.Data.Users.Single(u => u.Key == "technician");
        Assert.DoesNotContain(Guid.Parse("a0000000-0000-0000-0000-000000000002"), user.Areas);
        Assert.True(await BlobCache.LocalMachine.GetObject<DateTimeOffset>("Last_Cache") > DateTimeOffset.Now.AddMinutes(-1));
    }

    [Fact]
    public async Task Another_role_picks_divisions_first_then_areas()
    {
        await using var app = await SignedIn("supervisor");
        await app.WaitForPage<Initialize>();
        await app.Navigate(PageDirectory.Permissions);
        var page = await app.WaitForPage<PermissionsPage>();
        var divisions = page.FindByName<VerticalStackLayout>("DivisionList");
        await FieldApp.Until(() => divisions.Children.Count == 2);
        Assert.False(page.FindByName<AreaFilterView>("AreaFilter").Parent is VisualElement { IsVisible: true });

        await Toggle((await Descendants<Switch>(divisions))[0]);
        await FieldApp.Press(page.FindByName<Button>("SetDivisionsButton"));
        var filter = page.FindByName<AreaFilterView>("AreaFilter");
        await FieldApp.Until(() => filter.BindingContext is AreaFilterViewModel { Items.Count: > 0 });
        await Toggle((await Descendants<Switch>(filter))[0]);
        await FieldApp.Press(page.FindByName<Button>("SetAreasButton"));

        await app.WaitForPage<MapPage>();
        var user = app.Store.Data.Users.Single(u => u.Key == "supervisor");
        Assert.Single(user.Divisions);
        Assert.Single(user.Areas);
    }

    static Task<List<T>> Descendants<T>(Element root) =>
        PhoneDevice.MainThread.RunAsync(() => root.GetVisualTreeDescendants().OfType<T>().ToList());
}
