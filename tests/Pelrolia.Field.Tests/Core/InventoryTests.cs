/*
 * Exercises the inventory and location requests end to end. Each test starts its own CoreApp,
 * signs in with StartSession, and sends requests through the app's MediatR mediator. It then
 * compares the answers, or the files they point to, with what the server's store holds. The store
 * is read or changed only under its Gate lock, as the Stored helper does for file bytes. Some
 * tests change the store before sending requests, so the server answers chunked, empty or newly
 * added files, or take the phone's network away to show what the device answers on its own.
 */
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Content;
using Pelrolia.Field.Core.Core.Views;
using Pelrolia.Field.Core.Execution;
using Pelrolia.Field.Core.Inventory;
using Pelrolia.Field.Core.Inventory.Map;
using Pelrolia.Field.Core.Inventory.Tagging;
using Pelrolia.Field.Core.Locations;
using Pelrolia.Field.Core.Locations.Map;
using Pelrolia.Field.Device;
using Pelrolia.Field.Server;
using MediatR;
using Pelrolia.Field.Tests.Support;
using Xunit;

namespace Pelrolia.Field.Tests.Core;

/// <summary>
/// The phone collection makes xUnit run this class one test at a time with the other classes in it,
/// since they all drive the same PhoneDevice and change its position and network.
/// </summary>
[Collection(PhoneCollection.Name)]
public class InventoryTests
{
    /// <summary>
    /// Ids of the seeded items NR-1001 and NR-1002. NR-1001 has a photo and a single content entry;
    /// NR-1002 has no photo.
    /// </summary>
    private static readonly Guid Nr1001 = new("10000000-0000-0000-0000-000000000001"), Nr1002 = new("10000000-0000-0000-0000-000000000002");
    /// <summary>
    /// Id of the Ridge Yard location, which holds NR-1001 and NR-1002 and three tasks in the seeded
    /// data.
    /// </summary>
    private static readonly Guid RidgeYard = new("b0000000-0000-0000-0000-000000000001");

    /// <summary>
    /// Reads the server's bytes for a file id under the store's lock, so a request being served
    /// cannot change the files meanwhile. The id is used through the indexer, so it must exist in
    /// the store.
    /// </summary>
    private static byte[] Stored(CoreApp app, string id)
    {
        lock (app.Store.Gate) return app.Store.Files[id].Bytes;
    }

    [Fact]
    public async Task Inventory_items_are_listed_and_found_by_tag()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());

        // GetInventoryItems answers the whole list, while FindInventoryItem looks up one item by
        // the id of the tag on it.
        var items = await app.Mediator.Send(new GetInventoryItems.Request());
        var tagged = await app.Mediator.Send(new FindInventoryItem.Request(new Guid("fa000000-0000-0000-0000-000000000002")));

        // The chosen areas of the current company only.
        Assert.Equal(new[] { "LS-2001", "LS-2002", "NR-1001", "NR-1002", "NR-1003" }, items.Select(i => i.Identifier).Order());
        // NR-1001 must come with the anchor value the seed gives it, which shows that anchors
        // travel with the listed items.
        Assert.Contains(items, i => i.Identifier == "NR-1001" && i.Anchors.Any(a => a.Value == "SN-40-1187"));
        Assert.Equal("NR-1003", tagged.Identifier);
        // A tag no item carries answers null rather than throwing.
        Assert.Null(await app.Mediator.Send(new FindInventoryItem.Request(Guid.NewGuid())));
    }

    [Fact]
    public async Task An_items_photo_comments_and_content_come_from_the_server()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());

        // The photo and download requests answer local file paths, so the test reads those files
        // back and compares them byte for byte with the server's copies.
        var photo = await app.Mediator.Send(new GetInventoryPhoto.Request(Nr1001));
        var comments = await app.Mediator.Send(new GetComments.Request(Nr1001));
        // Assert.Single both checks that NR-1001 has exactly one content entry and unwraps it.
        var content = Assert.Single(await app.Mediator.Send(new GetContent.Request(Nr1001)));
        var download = await app.Mediator.Send(new DownloadInventoryContent.Request(content.Id));

        Assert.Equal(Stored(app, "photo-nr-1001"), await File.ReadAllBytesAsync(photo));
        // The comparison is ordered, so the comments must arrive in the server's order.
        Assert.Equal(new[] { "Burner replaced last winter.", "Access gate code is 4411." }, comments.Select(c => c.Comment));
        Assert.Equal("Nameplate", content.Name);
        Assert.Equal(Stored(app, "content-nameplate"), await File.ReadAllBytesAsync(download));
        // An item without a photo gives a path where no file is.
        Assert.False(File.Exists(await app.Mediator.Send(new GetInventoryPhoto.Request(Nr1002))));
    }

    [Fact]
    public async Task Files_sent_chunked_or_empty_are_downloaded_as_sent()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        // A file id that is also task content. Its bytes are emptied below, so the server answers
        // it with a zero length.
        const string unit = "ee000000-0000-0000-0000-000000000005_unit.png";
        Guid nameplate = new("cf000000-0000-0000-0000-000000000001"), blank = Guid.NewGuid();
        lock (app.Store.Gate)
        {
            // Marking both files Chunked means the download cannot learn the size up front, yet
            // the whole body must still arrive.
            app.Store.Files["photo-nr-1001"].Chunked = app.Store.Files["content-nameplate"].Chunked = true; // no Content-Length
            app.Store.Files[unit].Bytes = []; // Content-Length 0
            // A new content entry on NR-1002 points at the emptied file, so
            // DownloadInventoryContent also has an empty file to fetch. It is added inside the
            // lock together with the other changes.
            app.Store.Data.Inventory.Single(i => i.Id == Nr1002).Contents.Add(new ContentEntry { Id = blank, File = unit });
        }
        // Sends any request that answers a path and reads the downloaded file back, so each case
        // below fits on one line.
        async Task<byte[]> Got(IRequest<string> download) => await File.ReadAllBytesAsync(await app.Mediator.Send(download));

        Assert.Equal(Stored(app, "photo-nr-1001"), await Got(new GetInventoryPhoto.Request(Nr1001)));
        // The same stored photo is fetched again as task content, so both download routes meet the
        // chunked answer.
        Assert.Equal(Stored(app, "photo-nr-1001"), await Got(new DownloadTaskContent.Request("photo-nr-1001")));
        Assert.Equal(Stored(app, "content-nameplate"), await Got(new DownloadInventoryContent.Request(nameplate)));
        // A zero-length answer must give an empty file, not a missing one.
        Assert.Empty(await Got(new DownloadTaskContent.Request(unit)));
        Assert.Empty(await Got(new DownloadInventoryContent.Request(blank)));
    }

    [Fact]
    public async Task AssignTag_tags_the_item_on_the_server_and_in_the_cache()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        var tag = Guid.NewGuid();
        // The distance is read before tagging, so the test can show afterwards that tagging leaves
        // the item's distance from the phone unchanged.
        var distance = (await app.Mediator.Send(new SearchSuggestedInventoryItems.Request("NR-1002"))).Single().DisplayDistance;

        await app.Mediator.Send(new AssignTag.Command { TagId = tag, InventoryItemId = Nr1002 });

        // Single fails unless exactly one item on the server carries the new tag, and that item
        // must be NR-1002.
        lock (app.Store.Gate)
            Assert.Equal(Nr1002, app.Store.Data.Inventory.Single(i => i.TagId == tag).Id);
        // Finding by the new tag answers NR-1002 with IsTagged set.
        var tagged = await app.Mediator.Send(new FindInventoryItem.Request(tag));
        Assert.Equal((Nr1002, true), (tagged.Id, tagged.IsTagged));
        // The suggestions are rebuilt from the changed list, measured from the phone.
        var suggestion = (await app.Mediator.Send(new SearchSuggestedInventoryItems.Request("NR-1002"))).Single();
        Assert.Equal((tag, distance), (suggestion.Item.TagId, suggestion.DisplayDistance));
    }

    [Fact]
    public async Task Locations_carry_markers_counts_items_and_tasks()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());

        var locations = await app.Mediator.Send(new GetLocations.Request());
        var yard = await app.Mediator.Send(new GetLocation.Request(RidgeYard));
        var items = await app.Mediator.Send(new GetLocationItems.Request(RidgeYard));
        var tasks = await app.Mediator.Send(new GetLocationTasks.Request(RidgeYard));

        // The identifiers are ordered first, so the check does not depend on the order the server
        // lists locations.
        Assert.Equal(new[] { "LSD 04-12-038-27W4", "Ridge Yard" }, locations.Select(l => l.Identifier).Order());
        Assert.Equal((52.2817, -113.8046), (yard.Marker.Latitude, yard.Marker.Longitude));
        // Ridge Yard counts two items and three tasks, which the lists fetched below must match.
        Assert.Equal((2, 3), (yard.InventoryCount, yard.TaskCount));
        var lsd = locations.Single(l => l.Identifier.StartsWith("LSD")).Marker;
        // The LSD marker carries more decimals than the test fixes, so both coordinates are
        // rounded to five places before comparing.
        Assert.Equal((52.26025, -113.7705), (Math.Round(lsd.Latitude, 5), Math.Round(lsd.Longitude, 5)));
        Assert.Equal(new[] { "NR-1001", "NR-1002" }, items.Select(i => i.Identifier).Order());
        Assert.Equal(new[] { "INS-0001", "TAG-0002", "VIS-0006" }, tasks.Select(t => t.Identifier).Order());
    }

    [Fact]
    public async Task Map_suggestions_are_searched_nearest_first()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        var here = PhoneDevice.Position;

        // The suggestions are built from the phone's own position, so every distance below is
        // measured from it.
        var built = await app.Mediator.Send(new BuildSuggestedInventoryItems.Request { Latitude = here.Latitude, Longitude = here.Longitude });
        // The search "nr-" matches the upper-case NR identifiers. Take = 2 keeps the nearest two,
        // which must be NR-1003 then NR-1001.
        var nearest = await app.Mediator.Send(new SearchSuggestedInventoryItems.Request("nr-") { Take = 2 });
        await app.Mediator.Send(new BuildSuggestedLocationItems.Request { Latitude = here.Latitude, Longitude = here.Longitude });
        var places = await app.Mediator.Send(new SearchSuggestedLocationItems.Request());
        var found = await app.Mediator.Send(new SearchSuggestedLocationItems.Request("yard"));

        // Every built suggestion is an inventory item, and every anchor on it is marked to show on
        // the card.
        Assert.All(built, s => Assert.Equal(ItemTypeEnum.InventoryItem, s.ItemType));
        Assert.All(built, s => Assert.All(s.Item.Anchors, a => Assert.True(a.DisplayCardItem)));
        Assert.Equal(new[] { "NR-1003", "NR-1001" }, nearest.Select(s => s.Name));
        // DisplayDistance is text, here "1 KM" for the nearest item.
        Assert.Equal("1 KM", nearest[0].DisplayDistance);
        Assert.All(places, s => Assert.Equal(ItemTypeEnum.Location, s.ItemType));
        // Comparing the distances with a sorted copy checks that the places come nearest first.
        Assert.Equal(places.Select(p => p.Distance).Order(), places.Select(p => p.Distance));
        // The search "yard" must match only Ridge Yard.
        Assert.Equal(RidgeYard, Assert.Single(found).Id);
    }

    [Fact]
    public async Task Task_content_is_downloaded_and_then_found_on_the_device()
    {
        await using var app = await CoreApp.StartAsync();
        await app.Mediator.Send(new StartSession.Command());
        const string fileId = "ee000000-0000-0000-0000-000000000005_unit.png";

        // The download stores the file on the device and answers its path.
        var path = await app.Mediator.Send(new DownloadTaskContent.Request(fileId));
        // With the network gone, the lookup below can only succeed from files already on the
        // device.
        await PhoneDevice.TakeNetworkAway();
        // FilePath points elsewhere, yet the file must be found by FileId at the path the download
        // used.
        var found = await app.Mediator.Send(new GetOrFetchContent.Request { FilePath = "elsewhere/" + fileId, FileId = fileId });

        Assert.Equal(Stored(app, fileId), await File.ReadAllBytesAsync(path));
        Assert.Equal(path, found.FullPath);
        // A file that is neither on the device nor reachable answers null.
        Assert.Null(await app.Mediator.Send(new GetOrFetchContent.Request { FilePath = "missing.png", FileId = "missing.png" }));
    }
}
