/*
 * Tests of the mediator's cache layer, with Akavache's LocalMachine blob cache behind it. They
 * check cached answers while offline, a backup followed by a restore of the whole cache, and item
 * updates whose list is not cached.
 */
using System.Reactive.Linq;
using Akavache;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Cache;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Inventory;
using Pelrolia.Field.Core.Apis.Inventory.Views;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Field.Core.Profile;
using Pelrolia.Field.Device;
using Pelrolia.Field.Tests.Support;
using Xunit;

namespace Pelrolia.Field.Tests.Core;

[Collection(PhoneCollection.Name)]
public class CoreCacheTests
{
    [Fact]
    public async Task MobileCacheBehavior_answers_from_the_cache_while_offline()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        var online = await app.Mediator.Send(new GetProfile.Request());

        await PhoneDevice.TakeNetworkAway();
        // Reset skips the cached answer, but with no network it falls back to the cache and
        // returns a new object.
        var offline = await app.Mediator.Send(new GetProfile.Request { Reset = true });

        Assert.Equal(online.UserName, offline.UserName);
        Assert.NotSame(online, offline);
        // Nothing cached and no network: no answer rather than an error.
        Assert.Null(await app.Mediator.Send(new GetCompanies.Request()));
    }

    [Fact]
    public async Task RestoreCache_brings_back_what_BackupCache_wrote()
    {
        await using var app = await CoreApp.StartAsync();
        // Restore reports false when no backup has been written yet.
        Assert.False(await app.Mediator.Send(new RestoreCache.Request()));
        await app.Mediator.Send(new StartSession.Command());
        var profile = await app.Mediator.Send(new GetProfile.Request());
        var unsent = new TaskExecutionDirtyItem { Id = Guid.NewGuid(), ReadyToCommit = true };
        // The unsent item is stored under the same Task_Execution_ key pattern the app uses for
        // task executions.
        await BlobCache.LocalMachine.InsertObject($"Task_Execution_{unsent.Id}", unsent);

        await app.Mediator.Send(new BackupCache.Request());
        // The cache is emptied, so only the restore can bring these entries back.
        await BlobCache.LocalMachine.InvalidateAll();
        Assert.True(await app.Mediator.Send(new RestoreCache.Request()));

        Assert.Equal(unsent.Id, (await BlobCache.LocalMachine.GetAllObjects<TaskExecutionDirtyItem>()).Single().Id);
        // With the network gone, the profile can come only from the restored cache.
        await PhoneDevice.TakeNetworkAway();
        Assert.Equal(profile.UserName, (await app.Mediator.Send(new GetProfile.Request())).UserName);
    }

    [Fact]
    public async Task An_item_update_with_its_list_not_cached_or_expired_leaves_the_list_to_the_next_fetch()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        var execution = new TaskExecutionItem { Id = Guid.NewGuid() };
        var inventory = new InventoryMapItem { Id = Guid.NewGuid() };

        await app.Mediator.Send(new UpdateExecutionItemCache.Command(execution));
        await app.Mediator.Send(new UpdateInventoryItemCache.Request(inventory));

        // The list was never cached, so the update does not add the item to it, and the next fetch
        // comes from the server.
        Assert.DoesNotContain(await app.Mediator.Send(new GetExecutionItems.Request()), i => i.Id == execution.Id);
        // The fetched inventory list has five items and does not include the updated one.
        Assert.Equal(5, (await app.Mediator.Send(new GetInventoryItems.Request())).Count);
    }
}
