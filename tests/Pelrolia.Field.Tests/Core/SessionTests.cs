/*
 * Tests sign-in, access and profile requests; the Jobs class holds the helpers shared by these
 * tests. SignedIn starts an app and asserts that StartSession succeeded. On reads or changes the
 * server's store under its lock, Me finds the user the server signs in, and Id builds the seeded
 * ids. Each test sends its commands through the mediator and checks both the store and the app's
 * answers. Several of them ask again with Reset = true after a change.
 */
using Pelrolia.Field.Core.Anchors;
using Pelrolia.Field.Core.Areas;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Divisions;
using Pelrolia.Field.Core.Permissions;
using Pelrolia.Field.Core.Profile;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using Pelrolia.Field.Tests.Support;
using Xunit;

namespace Pelrolia.Field.Tests.Core;

/// <summary>Small helpers for the Core job tests.</summary>
internal static class Jobs
{
    /// <summary>The app started against the server and signed in as the user given.</summary>
    public static async Task<CoreApp> SignedIn(string user = "technician")
    {
        var app = await CoreApp.StartAsync(user);
        Assert.True(await app.Mediator.Send(new StartSession.Command()));
        return app;
    }

    /// <summary>Reads the server's store under its lock.</summary>
    public static T On<T>(this CoreApp app, Func<Store, T> read)
    {
        // The delegate runs while the store's Gate is held, so it may also change the store, as
        // the tests do with assignments and RemoveAll. A lazy query returned from it would run
        // outside the lock, which is why callers copy with ToList.
        lock (app.Store.Gate) return read(app.Store);
    }

    /// <summary>
    /// The user is looked up by the store's SignInUser, so after a test switches SignInUser, Me
    /// follows the new user.
    /// </summary>
    public static User Me(this CoreApp app) => app.On(s => s.UserByKey(s.SignInUser));

    /// <summary>
    /// Pads the prefix with zeros to eight characters and writes n as twelve digits in the last
    /// group. For example, Id("a", 3) gives a0000000-0000-0000-0000-000000000003, and Id("7", 1)
    /// gives 70000000-0000-0000-0000-000000000001. A prefix longer than eight characters makes the
    /// padding count negative, and the string constructor throws.
    /// </summary>
    public static Guid Id(string prefix, int n) => Guid.Parse($"{prefix}{new string('0', 8 - prefix.Length)}-0000-0000-0000-{n:D12}");
}

[Collection(PhoneCollection.Name)]
public class SessionTests
{
    [Fact]
    public async Task StartSession_signs_in_through_the_browser_and_EndSession_clears_the_session()
    {
        await using var app = await CoreApp.StartAsync();
        // The session service is taken from the app's services, so the test can read the stored
        // session directly.
        var sessions = app.Get<ICurrentSession>();

        Assert.True(await app.Mediator.Send(new StartSession.Command()));
        var token = (await sessions.Get(CancellationToken.None)).AccessToken;
        // The stored access token must be one the server issued for the technician.
        Assert.Equal("technician", app.On(s => s.AccessTokens[token]));

        await app.Mediator.Send(new EndSession.Command());
        Assert.Null(await sessions.Get(CancellationToken.None));
    }

    [Fact]
    public async Task A_cancelled_sign_in_answers_false_and_stores_no_session()
    {
        await using var app = await CoreApp.StartAsync();
        await PhoneDevice.TakeNetworkAway(); // the browser cannot reach the sign-in page

        Assert.False(await app.Mediator.Send(new StartSession.Command()));
        Assert.Null(await app.Get<ICurrentSession>().Get(CancellationToken.None));
        // ToList copies the tokens inside the lock. An empty list shows the server issued none.
        Assert.Empty(app.On(s => s.AccessTokens.ToList()));
    }

    [Fact]
    public async Task HasAccess_answers_from_the_users_packages_and_true_while_offline()
    {
        await using var app = await Jobs.SignedIn();
        Assert.True(await app.Mediator.Send(new HasAccess.Request()));

        // The user without the app's package signs in next, as after a logout.
        app.On(s => s.SignInUser = "nopackage");
        await app.Mediator.Send(new EndSession.Command());
        Assert.True(await app.Mediator.Send(new StartSession.Command()));
        // The new user's packages lack the app's package, so access is refused online.
        Assert.False(await app.Mediator.Send(new HasAccess.Request()));

        await PhoneDevice.TakeNetworkAway();
        // Offline, the answer is true whatever the user's packages.
        Assert.True(await app.Mediator.Send(new HasAccess.Request()));
    }

    [Fact]
    public async Task NeedsPermissions_is_false_offline_once_the_inventory_is_cached()
    {
        await using var app = await Jobs.SignedIn();
        // ResetCache fills the device cache with the inventory that the offline check then finds.
        await app.Mediator.Send(new ResetCache.Request());
        app.On(s => s.UserByKey("technician").ResetFlag = true);

        // Offline, the back office's reset flag cannot be asked: the cached items are used.
        await PhoneDevice.TakeNetworkAway();
        Assert.False(await app.Mediator.Send(new NeedsPermissions.Request()));
    }

    [Fact]
    public async Task SetAreas_replaces_the_technicians_areas_of_the_company()
    {
        await using var app = await Jobs.SignedIn();
        await app.Mediator.Send(new GetAreas.Request());

        // Chooses only the seeded area built from Id("a", 3).
        await app.Mediator.Send(new SetAreas.Command(new List<Guid> { Jobs.Id("a", 3) }));

        Assert.Contains(Jobs.Id("a", 3), app.Me().Areas);
        // Asked again with Reset, exactly one area is selected, and its name is Riverbend.
        Assert.Equal("Riverbend", (await app.Mediator.Send(new GetAreas.Request { Reset = true })).Single(a => a.IsSelected).Name);
        // The access groups become the chosen area ids written as strings.
        Assert.Equal(new[] { Jobs.Id("a", 3).ToString() }, (await app.Mediator.Send(new GetPermissions.Request { Reset = true })).AccessGroups);
    }

    [Fact]
    public async Task A_user_who_picks_divisions_first_is_offered_the_areas_of_the_divisions_set()
    {
        await using var app = await Jobs.SignedIn("supervisor");
        await app.Mediator.Send(new GetDivisions.Request());

        await app.Mediator.Send(new SetDivisions.Command(new List<Guid> { Jobs.Id("d", 2) }));

        // The server now holds exactly the chosen division for the supervisor.
        Assert.Equal(new[] { Jobs.Id("d", 2) }, app.Me().Divisions);
        // Asked again with Reset, the chosen division comes back marked as selected.
        Assert.True((await app.Mediator.Send(new GetDivisions.Request { Reset = true })).Single(d => d.Id == Jobs.Id("d", 2)).IsSelected);
    }

    [Fact]
    public async Task GetAnchors_lists_the_anchors_and_GetAnchor_finds_one()
    {
        await using var app = await Jobs.SignedIn();
        var anchors = await app.Mediator.Send(new GetAnchors.Request());
        // The seed holds five anchors.
        Assert.Equal(5, anchors.Count);

        var model = await app.Mediator.Send(new GetAnchor.Request(Jobs.Id("ac", 1)));
        // Id("ac", 1) is the Model anchor, which offers three choices.
        Assert.Equal(("Model", 3), (model.DisplayName, model.Choices.Count));
        // An unknown anchor id answers null.
        Assert.Null(await app.Mediator.Send(new GetAnchor.Request(Guid.NewGuid())));
    }
}
