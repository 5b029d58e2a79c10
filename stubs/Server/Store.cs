// Stands in for the back end's data: the in-memory store the server stand-in serves from,
// loaded from seed.json and changed by what the app posts.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Pelrolia.Inventory.Tasking.Engine.Execution;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;

namespace Pelrolia.Field.Server;

/// <summary>Task statuses by number, as Core's TaskItemStatusEnum writes them.</summary>
public enum TaskItemStatus { Outstanding = 1, Assigned = 2, Completed = 3, StartProgress = 4, Suspended = 5, CanNotComplete = 6, Rejected = 7 }

public class Company { public Guid Id { get; set; } public string Name { get; set; } }

public class User
{
    public Guid Id { get; set; }
    /// <summary>The sign-in option's name: technician, supervisor, nopackage.</summary>
    public string Key { get; set; }
    public string UserName { get; set; }
    public bool IsInternal { get; set; }
    public List<string> Roles { get; set; } = new();
    public List<Guid> Packages { get; set; } = new();
    public List<Guid> Companies { get; set; } = new();
    public Guid CompanyId { get; set; }
    public List<Guid> Areas { get; set; } = new();
    public List<Guid> Divisions { get; set; } = new();
    public bool ResetFlag { get; set; }
    /// <summary>Users who are neither Mobile nor Technician choose divisions before areas.</summary>
    [JsonIgnore] public bool PicksDivisions => !Roles.Contains("Mobile") && !Roles.Contains("Technician");
}

public class Division { public Guid Id { get; set; } public string Name { get; set; } public Guid CompanyId { get; set; } }
public class Area { public Guid Id { get; set; } public string Name { get; set; } public Guid DivisionId { get; set; } }

public class Anchor
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public int Order { get; set; }
    public string MobileIconName { get; set; }
    public AnchorTypeEnum AnchorType { get; set; }
    public List<string> Choices { get; set; } = new();
    public bool DisplayListItem { get; set; }
    public bool DisplayCardItem { get; set; }
}

public class ContentEntry
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public int ImageType { get; set; }
    public DateTimeOffset UploadedOn { get; set; }
    public Guid UploadedBy { get; set; }
    public string File { get; set; }
}

public class CommentEntry
{
    public Guid Id { get; set; }
    public string Comment { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public string CreatedBy { get; set; }
}

public class InventoryItem
{
    public Guid Id { get; set; }
    public string Identifier { get; set; }
    public Guid AreaId { get; set; }
    public Guid? LocationId { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public DateTimeOffset? EffectiveDate { get; set; }
    public Guid? TagId { get; set; }
    public bool IsLocked { get; set; }
    /// <summary>Anchor id to value.</summary>
    public Dictionary<Guid, string> Anchors { get; set; } = new();
    /// <summary>Key into the files of the photo shown for the item, if any.</summary>
    public string Photo { get; set; }
    public List<ContentEntry> Contents { get; set; } = new();
    public List<CommentEntry> Comments { get; set; } = new();
}

public class Location
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string LocationType { get; set; }
    public Guid AreaId { get; set; }
    public JToken SpatialData { get; set; }
    public JToken Properties { get; set; }
}

public class Answer
{
    public string Section { get; set; }
    public int Order { get; set; }
    public JObject Set { get; set; }
}

public class RoutePoint { public DateTimeOffset Timestamp { get; set; } public double Latitude { get; set; } public double Longitude { get; set; } }

public class TaskState
{
    public Guid Id { get; set; }
    public Guid ExecutionId { get; set; }
    public string Identifier { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public Guid TemplateId { get; set; }
    public string Template { get; set; }
    public TaskTargetEnum TargetType { get; set; }
    public Guid TargetId { get; set; }
    public TaskItemStatus Status { get; set; }
    public string AssignedTo { get; set; }
    public string Reason { get; set; }
    public bool IsAdhocTask { get; set; }
    /// <summary>Seed only: answers written into the generated execution item (a rejected task's earlier work).</summary>
    public List<Answer> Answers { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public Guid AreaId { get; set; }
    public Guid? LocationId { get; set; }
    public string CompletedBy { get; set; }
    public List<RoutePoint> Routes { get; set; } = new();
    /// <summary>The execution item as last generated or posted.</summary>
    public JObject Execution { get; set; }
}

public class SeedFile { public string Id { get; set; } public string FileName { get; set; } public string ContentType { get; set; } public string Base64 { get; set; } }

/// <summary>Chunked: sent without a Content-Length, as a server streaming or compressing it does.</summary>
public class StoredFile { public string FileName { get; set; } public string ContentType { get; set; } public byte[] Bytes { get; set; } public bool Chunked { get; set; } }

public class UploadRecord { public string Kind { get; set; } public string Id { get; set; } public string FileName { get; set; } public string ContentType { get; set; } public long Length { get; set; } public string UserName { get; set; } }

public class Seed
{
    public List<Company> Companies { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Division> Divisions { get; set; } = new();
    public List<Area> Areas { get; set; } = new();
    public List<Anchor> Anchors { get; set; } = new();
    public List<InventoryItem> Inventory { get; set; } = new();
    public List<Location> Locations { get; set; } = new();
    public List<TaskTemplate> Templates { get; set; } = new();
    public List<TaskState> Tasks { get; set; } = new();
    public List<SeedFile> Files { get; set; } = new();
}

/// <summary>
/// The whole server state. Callers lock <see cref="Gate"/> around every read and change.
/// </summary>
public class Store
{
    public static readonly JsonSerializerSettings Json = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        DateParseHandling = DateParseHandling.None,
    };

    public readonly object Gate = new();
    public Seed Data { get; private set; }
    public Dictionary<string, StoredFile> Files { get; } = new();
    public List<UploadRecord> Uploads { get; } = new();
    public Dictionary<string, int> Counts { get; } = new();
    /// <summary>Statuses the next gateway calls answer with instead of their own (queued by tests).</summary>
    public Queue<int> FailNext { get; } = new();

    /// <summary>The user the sign-in stand-in signs in (a user's Key).</summary>
    public string SignInUser { get; set; } = "technician";

    public Dictionary<string, (string User, string RedirectUri)> Codes { get; } = new();
    public Dictionary<string, string> AccessTokens { get; } = new();

    public void Count(string what) => Counts[what] = Counts.GetValueOrDefault(what) + 1;

    // ---- loading ----

    /// <summary>Reads the seed from the path given, else seed.json beside the assembly, else the embedded copy.</summary>
    public static string ReadSeed(string path)
    {
        if (!string.IsNullOrEmpty(path)) return File.ReadAllText(path);
        var beside = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json");
        return File.ReadAllText(beside);
    }

    public static Store Load(string seedJson, string signInUser)
    {
        var store = new Store { Data = JsonConvert.DeserializeObject<Seed>(seedJson, Json) };
        if (store.Data.Users.All(u => u.Key != signInUser))
            throw new ArgumentException($"Unknown user '{signInUser}'; the seed has: {string.Join(", ", store.Data.Users.Select(u => u.Key))}");
        store.SignInUser = signInUser;
        foreach (var f in store.Data.Files)
            store.Files[f.Id] = new StoredFile { FileName = f.FileName ?? f.Id, ContentType = f.ContentType, Bytes = Convert.FromBase64String(f.Base64) };

        var mediator = new ServiceCollection()
            .AddMediatR(c => c.RegisterServicesFromAssembly(typeof(GenerateExecutionItem).Assembly))
            .BuildServiceProvider()
            .GetRequiredService<IMediator>();
        foreach (var task in store.Data.Tasks)
            store.Prepare(task, mediator);
        return store;
    }

    /// <summary>Places a seeded task at its target and builds its execution item from its template with the engine.</summary>
    private void Prepare(TaskState task, IMediator mediator)
    {
        var template = Data.Templates.First(t => t.Id == task.TemplateId);
        var target = Target(task.TargetType, task.TargetId) ?? throw new InvalidOperationException($"Task {task.Identifier}: unknown target {task.TargetId}");
        task.Template = template.Name;
        (task.Latitude, task.Longitude, task.AreaId, task.LocationId) = (target.Latitude, target.Longitude, target.AreaId, target.LocationId);

        var item = mediator.Send(new GenerateExecutionItem.Request
        {
            Id = task.ExecutionId,
            CompanyId = CompanyOfArea(task.AreaId),
            TaskId = task.Id,
            TaskTemplate = template,
            Target = target.Details,
        }).GetAwaiter().GetResult();
        item.TaskIdentifier = task.Identifier;
        item.TaskReason = task.Reason;
        item.CompletedBy = task.CompletedBy;
        task.Execution = JObject.FromObject(item, JsonSerializer.Create(Json));

        foreach (var answer in task.Answers ?? new())
        {
            var step = task.Execution["sections"]!.FirstOrDefault(s => (string)s["name"] == answer.Section)?["steps"]!
                .FirstOrDefault(s => (int)s["order"] == answer.Order)
                ?? throw new InvalidOperationException($"Task {task.Identifier}: no step {answer.Section}/{answer.Order}");
            ((JObject)step["executionItem"])?.Merge(answer.Set);
            step["isTouched"] = true;
        }
        task.Answers = null;
    }

    // ---- lookups ----

    public record TargetInfo(double Latitude, double Longitude, Guid AreaId, Guid? LocationId, string Identifier, TaskTargetDetails Details);

    /// <summary>Where a task target sits, with the target details the engine reads.</summary>
    public TargetInfo Target(TaskTargetEnum type, Guid id)
    {
        if (type == TaskTargetEnum.Inventory)
        {
            var item = Data.Inventory.FirstOrDefault(i => i.Id == id);
            if (item == null) return null;
            var details = new TaskTargetDetails
            {
                Id = item.Id, Type = type, Identifier = item.Identifier, Access = new List<string> { Group(item.AreaId) },
                Anchors = item.Anchors.Select(a => new AnchorDetailItem { AnchorId = a.Key, Name = Data.Anchors.FirstOrDefault(x => x.Id == a.Key)?.Name, Value = a.Value }).ToList(),
            };
            return new TargetInfo(item.Latitude, item.Longitude, item.AreaId, item.LocationId, item.Identifier, details);
        }
        var location = Data.Locations.FirstOrDefault(l => l.Id == id);
        if (location == null) return null;
        var (lat, lon) = Marker(location);
        return new TargetInfo(lat, lon, location.AreaId, location.Id, location.Name, new TaskTargetDetails
        {
            Id = location.Id, Type = type, Identifier = location.Name, Access = new List<string> { Group(location.AreaId) }, Anchors = new(),
        });
    }

    /// <summary>A point's coordinates, or the mean of an LSD polygon's corners.</summary>
    public static (double Latitude, double Longitude) Marker(Location location)
    {
        if (location.LocationType == "Point")
        {
            var c = location.SpatialData["geometry"]!["coordinates"]!;
            return ((double)c[1], (double)c[0]);
        }
        var ring = location.SpatialData["features"]![0]!["geometry"]!["coordinates"]![0]!.ToList();
        if (ring.Count > 1 && JToken.DeepEquals(ring[0], ring[^1])) ring.RemoveAt(ring.Count - 1);
        return (ring.Average(p => (double)p[1]), ring.Average(p => (double)p[0]));
    }

    /// <summary>An area's access group is its id.</summary>
    public static string Group(Guid areaId) => areaId.ToString();

    public Area Area(Guid id) => Data.Areas.FirstOrDefault(a => a.Id == id);
    public Division DivisionOfArea(Guid areaId) => Data.Divisions.FirstOrDefault(d => d.Id == Area(areaId)?.DivisionId);
    public Guid CompanyOfArea(Guid areaId) => DivisionOfArea(areaId)?.CompanyId ?? Guid.Empty;
    public User UserByKey(string key) => Data.Users.FirstOrDefault(u => u.Key == key);

    /// <summary>The areas offered to the user: the company's, or only those in the chosen divisions for users who pick divisions first.</summary>
    public IEnumerable<Area> OfferedAreas(User user) => Data.Areas.Where(a =>
        CompanyOfArea(a.Id) == user.CompanyId && (!user.PicksDivisions || user.Divisions.Contains(a.DivisionId)));

    /// <summary>The user's access groups: the assigned areas among those offered.</summary>
    public List<string> AccessGroups(User user) =>
        OfferedAreas(user).Where(a => user.Areas.Contains(a.Id)).Select(a => Group(a.Id)).ToList();

    /// <summary>Tasks an outstanding query returns: open, in one of the groups, and not held by someone else.</summary>
    public IEnumerable<TaskState> OutstandingTasks(User user, IEnumerable<string> groups)
    {
        var set = new HashSet<string>(groups ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        return Data.Tasks.Where(t => set.Contains(Group(t.AreaId))
            && t.Status is not (TaskItemStatus.Completed or TaskItemStatus.CanNotComplete)
            && (t.AssignedTo == null || t.AssignedTo == user.UserName));
    }

    /// <summary>Finds a task by its own id or by its execution item's id (Release and CanNotComplete send the latter).</summary>
    public TaskState FindTask(Guid id) => Data.Tasks.FirstOrDefault(t => t.Id == id) ?? Data.Tasks.FirstOrDefault(t => t.ExecutionId == id);

    /// <summary>Derives a stable id from two ids, for rows the seed does not name.</summary>
    public static Guid Derive(Guid a, Guid b) => new(MD5.HashData(a.ToByteArray().Concat(b.ToByteArray()).ToArray()));

    // ---- views (shapes of Core's views, camelCase) ----

    public object TaskView(TaskState t)
    {
        var location = t.LocationId is { } lid ? Data.Locations.FirstOrDefault(l => l.Id == lid) : null;
        return new
        {
            t.Id, t.Identifier, t.Title, t.Description, t.Template, Status = (int)t.Status, t.Reason, t.AssignedTo,
            t.IsAdhocTask, t.Latitude, t.Longitude, LocationId = t.LocationId?.ToString(), LocationName = location?.Name,
        };
    }

    public JObject ExecutionView(TaskState t)
    {
        var item = (JObject)t.Execution.DeepClone();
        item["taskStatus"] = t.Status.ToString();
        item["taskReason"] = t.Reason;
        return item;
    }

    public object InventoryView(InventoryItem i) => new
    {
        i.Id, i.Identifier, i.Longitude, i.Latitude,
        Division = DivisionOfArea(i.AreaId)?.Name, Area = Area(i.AreaId)?.Name,
        i.LocationId, i.EffectiveDate, IsTagged = i.TagId != null, i.TagId, i.IsLocked,
        Anchors = i.Anchors.Select(v => (Anchor: Data.Anchors.FirstOrDefault(a => a.Id == v.Key), v.Value))
            .Where(x => x.Anchor != null).OrderBy(x => x.Anchor.Order)
            .Select(x => new
            {
                Id = Derive(i.Id, x.Anchor.Id), AnchorId = x.Anchor.Id, x.Anchor.DisplayName, x.Anchor.Order, x.Anchor.MobileIconName,
                x.Anchor.DisplayListItem, x.Anchor.DisplayCardItem, x.Value, x.Anchor.AnchorType,
            }).ToList(),
    };

    public object AnchorView(Anchor a) => new
    {
        a.Id, a.Name, a.DisplayName, a.Order, a.MobileIconName, Value = (string)null, Parent = (string)null, a.AnchorType,
        Choices = a.Choices.Select(c => new { Id = Derive(a.Id, new Guid(MD5.HashData(Encoding.UTF8.GetBytes(c)))), Name = c, AnchorId = a.Id, DependentAnchorId = (Guid?)null, DependentAnchorValue = (string)null }).ToList(),
        Dependencies = new List<object>(),
    };

    public object LocationView(Location l) => new
    {
        l.Id, Name = l.Name, l.LocationType, l.SpatialData, l.Properties, Content = new List<object>(), AccessGroups = new List<string> { Group(l.AreaId) },
    };
}
