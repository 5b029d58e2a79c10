/*
 * Tests of the QR, confirmation and filter popups, run through the CommonApp harness. Each test
 * drives controls it finds in the visual tree, then checks what the popup returns, what stays on
 * the modal stack, or what the fake server store recorded for the user. The popup tests open their
 * popup through IPopupService and wait for it with PopupShown before pressing anything. The filter
 * tests start a session first, so the filter's mediator requests reach the store.
 */
using BarcodeScanning;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Pelrolia.Field.Common.Area;
using Pelrolia.Field.Common.Confirmation;
using Pelrolia.Field.Common.Controls.PelroliaSwitch;
using Pelrolia.Field.Common.Division;
using Pelrolia.Field.Common.QrCode;
using Pelrolia.Field.Core.Areas;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Divisions;
using Pelrolia.Field.Tests.Support;
using Xunit;
using static Pelrolia.Field.Tests.Support.CommonApp;

namespace Pelrolia.Field.Tests.Common;

/// <summary>
/// xUnit runs this class one test at a time, together with every other class in the same named
/// collection, never in parallel with them.
/// </summary>
[Collection(PhoneCollection.Name)]
public class PopupAndFilterTests
{
    /// <summary>
    /// A popup appears on the modal stack only some time after ShowPopupAsync returns, so this
    /// polls with Until. The assert turns a timeout into a test failure instead of a failed cast on
    /// the next line.
    /// </summary>
    static async Task<PopupPage> PopupShown(CommonApp app)
    {
        Assert.True(await Until(() => app.Navigation.ModalStack.LastOrDefault() is PopupPage));
        return (PopupPage)app.Navigation.ModalStack.Last();
    }

    [Fact]
    public Task QR_popup_rejects_an_unknown_code_with_a_toast_and_scans_on() => RunAsync(async app =>
    {
        // Not awaited here: the task completes only when the popup closes, carrying its result.
        var scan = app.Get<IPopupService>().ShowPopupAsync<QRCodePopupViewModel>();
        var popup = await PopupShown(app);
        var camera = Find<CameraView>(popup).Single();

        // The code has a random id under a host the app does not use for tags, so the popup must
        // reject it.
        Assert.True(camera.Detect($"https://elsewhere.example/tags/{Guid.NewGuid()}"));

        Assert.True(await Until(() => app.Toasts.Any(t => t.Contains("not a known RalroLia formatted barcode"))));
        // The rejected code leaves the same popup open as the only modal page.
        Assert.Same(popup, app.Navigation.ModalStack.Single());
        // Scanning is paused while a code is handled, so the test waits for it to resume.
        Assert.True(await Until(() => !camera.PauseScanning));
        Press(Find<Button>(popup, b => b.Text == "Cancel").Single());
        Assert.Null(await scan);
        Assert.Empty(app.Navigation.ModalStack);
    });

    [Fact]
    public Task Confirmation_popup_answers_true_on_confirm() => RunAsync(async app =>
    {
        // As the app asks before starting a task.
        var asked = app.Get<IPopupService>().ShowPopupAsync<ConfirmationPopupViewModel>(viewModel =>
        {
            viewModel.Header = "Start Task";
            viewModel.ConfirmButtonText = "Start Task";
            viewModel.ConfirmationType = ConfirmationTypeEnum.Start;
            viewModel.SetStyle();
        });
        var popup = await PopupShown(app);
        // The header label and the confirm button both read "Start Task", so together they give
        // two matches.
        Assert.Equal(2, Find<Label>(popup, l => l.Text == "Start Task").Count + Find<Button>(popup, b => b.Text == "Start Task").Count);

        Press(((ConfirmationPopup)popup.Popup).ConfirmButton);

        // The popup answers with a nullable bool, hence comparing with true.
        Assert.Equal(true, await asked);
        Assert.Empty(app.Navigation.ModalStack);
    });

    [Fact]
    public Task Area_filter_searches_and_sends_the_areas_switched_on() => RunAsync(async app =>
    {
        Assert.True(await app.Mediator.Send(new StartSession.Command()));
        var filter = new AreaFilterViewModel(app.Mediator, await app.Mediator.Send(new GetAreas.Request()));
        var view = new AreaFilterView { BindingContext = filter };
        // The view must be shown so its bindings run before Find walks the tree.
        await app.ShowAsync(view);
        var search = Find<SearchBar>(view).Single();

        // An upper-case query still finds "Riverbend", so the match ignores case.
        search.Text = "RIVER";
        Assert.Equal(["Riverbend"], filter.Items.Select(a => a.Name));
        ((ISwitch)Find<PelroliaSwitch>(view).Single()).IsOn = true;
        search.Text = "";
        // With the search cleared, all four areas are listed again.
        Assert.Equal(4, Find<PelroliaSwitch>(view).Count);
        await filter.UpdatePermissionsCommand.ExecuteAsync(null);

        // The stored ids are sorted before comparing, so the order they were sent in does not
        // matter.
        Assert.Equal(["a0000000-0000-0000-0000-000000000001", "a0000000-0000-0000-0000-000000000002", "a0000000-0000-0000-0000-000000000003", "a0000000-0000-0000-0000-000000000004"],
            app.Store.UserByKey("technician").Areas.Select(a => a.ToString()).Order());
    });

    /// <summary>
    /// This test runs as the "supervisor" user, the last argument to RunAsync.
    /// </summary>
    [Fact]
    public Task Division_filter_keeps_the_divisions_chosen_across_searches_and_sends_them_all() => RunAsync(async app =>
    {
        Assert.True(await app.Mediator.Send(new StartSession.Command()));
        var filter = new DivisionFilterViewModel(app.Mediator, await app.Mediator.Send(new GetDivisions.Request()));

        await filter.SearchCommand.ExecuteAsync("south");
        Assert.Equal("South Division", filter.Items.Single().Name);
        filter.Items.Single().IsSelected = true;
        await filter.SearchCommand.ExecuteAsync("");
        // A choice made under one search is still selected after the search changes.
        Assert.True(filter.Items.Single(x => x.Name == "South Division").IsSelected);
        await filter.SearchCommand.ExecuteAsync("north");
        filter.Items.Single().IsSelected = true;
        await filter.UpdatePermissionsCommand.ExecuteAsync(null);

        // Both divisions, chosen under different searches, are sent in one update.
        Assert.Equal([Guid.Parse("d0000000-0000-0000-0000-000000000001"), Guid.Parse("d0000000-0000-0000-0000-000000000002")],
            app.Store.UserByKey("supervisor").Divisions.Order());
    }, "supervisor");
}
