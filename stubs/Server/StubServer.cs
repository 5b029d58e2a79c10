// Stands in for the back end gateway (the routes of Core's Refit interfaces, under the paths of
// Core's UpdateApiDirectory) and for the sign-in service (connect/authorize and connect/token of
// UpdateSettings). Both are served from one address.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;

namespace Pelrolia.Field.Server;

public static class StubServer
{
    /// <summary>
    /// Builds the server. Command-line options: --urls, --user technician|supervisor|nopackage
    /// (who the sign-in signs in; default technician), --seed path/to/seed.json (default: seed.json beside the assembly).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(StubServer).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        // Read from the arguments only: configuration would also see the USER environment variable.
        var store = Store.Load(Store.ReadSeed(Option(args, "seed")), Option(args, "user") ?? "technician");
        builder.Services.AddSingleton(store);

        var app = builder.Build();
        app.Use(async (ctx, next) =>
        {
            // A prefix ending in '/' would give "//route"; treat it as one slash.
            ctx.Request.Path = Regex.Replace(ctx.Request.Path.Value ?? "", "/{2,}", "/");
            await next();
        });
        app.UseRouting(); // after the slash fix, so routes match the fixed path
        app.Use(async (ctx, next) =>
        {
            var path = ctx.Request.Path.Value ?? "";
            if (path.StartsWith("/connect/"))
            {
                await next();
                return;
            }
            // Gateway: only tokens this server issued.
            var header = ctx.Request.Headers.Authorization.ToString();
            User user = null;
            lock (store.Gate)
                if (header.StartsWith("Bearer ") && store.AccessTokens.TryGetValue(header[7..].Trim(), out var key))
                    user = store.UserByKey(key);
            if (user == null)
            {
                ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                ctx.Response.Headers.WWWAuthenticate = "Bearer";
                return;
            }
            lock (store.Gate)
                if (store.FailNext.TryDequeue(out var status))
                {
                    ctx.Response.StatusCode = status;
                    return;
                }
            ctx.Items["user"] = user;
            await next();
        });

        MapSignIn(app, store);
        MapGateway(app, store);
        return app;
    }

    /// <summary>The value of "--name value" or "--name=value", or null.</summary>
    private static string Option(string[] args, string name)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--" + name && i + 1 < args.Length) return args[i + 1];
            if (args[i].StartsWith("--" + name + "=")) return args[i][(name.Length + 3)..];
        }
        return null;
    }

    /// <summary>Builds and starts the server in this process, e.g. StartAsync("http://127.0.0.1:0") for a free port; see <see cref="Address"/>.</summary>
    public static async Task<WebApplication> StartAsync(string url, string user = "technician", string seedPath = null)
    {
        var args = new List<string> { "--urls", url, "--user", user };
        if (seedPath != null) args.AddRange(new[] { "--seed", seedPath });
        var app = Build(args.ToArray());
        await app.StartAsync();
        return app;
    }

    /// <summary>The address the started server listens on (with the real port when started on port 0), without a trailing slash.</summary>
    public static string Address(this WebApplication app) => app.Urls.First().TrimEnd('/');

    public static Store GetStore(this WebApplication app) => app.Services.GetRequiredService<Store>();

    // ---------------------------------------------------------------- helpers

    private static IResult Json(object value, int status = 200) =>
        Results.Content(JsonConvert.SerializeObject(value, Store.Json), "application/json", Encoding.UTF8, status);

    private static IResult Problem(int status, string message) => Json(new { error = message }, status);

    private static async Task<T> Body<T>(HttpRequest request) where T : class
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        try { return JsonConvert.DeserializeObject<T>(text, Store.Json); }
        catch (JsonException) { return null; }
    }

    private static User Me(HttpContext ctx) => (User)ctx.Items["user"];

    private static string NewToken(string prefix) => prefix + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    private static IResult Bytes(StoredFile file) =>
        file == null ? Results.NotFound()
        : file.Chunked ? Results.Stream(body => body.WriteAsync(file.Bytes).AsTask(), file.ContentType ?? "application/octet-stream", file.FileName)
        : Results.Bytes(file.Bytes, file.ContentType ?? "application/octet-stream", file.FileName);

    // Request bodies (Newtonsoft matches camelCase names case-insensitively).
    private class IdBody { public Guid Id { get; set; } }
    private class PositionBody { public Guid Id { get; set; } public double Latitude { get; set; } public double Longitude { get; set; } }
    private class RouteBody { public Guid Id { get; set; } public DateTimeOffset Timestamp { get; set; } public double Latitude { get; set; } public double Longitude { get; set; } }
    private class GroupsBody { public List<string> AccessGroups { get; set; } }
    private class AreasBody { public List<Guid> Areas { get; set; } }
    private class DivisionsBody { public List<Guid> Divisions { get; set; } }
    private class TagBody { public Guid TagId { get; set; } public Guid AssetId { get; set; } }
    private class ItemBody { public JObject Item { get; set; } public DateTimeOffset? StartedOn { get; set; } }
    private class ReleaseBody { public Guid ItemTaskId { get; set; } public DateTimeOffset ReleasedOn { get; set; } }
    private class CanNotBody { public Guid ItemTaskId { get; set; } public string Reason { get; set; } public DateTimeOffset ExecutedOn { get; set; } }

    // ---------------------------------------------------------------- sign-in service

    private static void MapSignIn(WebApplication app, Store store)
    {
        // The phone's browser part: no credentials are typed; the configured user is signed in.
        app.MapGet("/connect/authorize", (HttpRequest request) =>
        {
            var redirect = request.Query["redirect_uri"].ToString();
            // A missing redirect_uri or a response_type other than code gets a 400 JSON body here.
            // An OAuth 2.0 authorization endpoint, once it knows the redirect URI is valid,
            // instead sends such errors back to that URI as an error query parameter. This stub
            // also accepts any redirect_uri without checking it against a registered one.
            if (string.IsNullOrEmpty(redirect) || request.Query["response_type"] != "code")
                return Problem(400, "redirect_uri and response_type=code are required");
            // This stub ignores client_id, scope and any PKCE code_challenge in the query, unlike
            // an OAuth 2.0 server, which requires client_id and binds the code to that client and,
            // when PKCE is used, to the challenge. Here the code records only the signed-in user
            // and the redirect URI.
            var code = NewToken("code_");
            lock (store.Gate) store.Codes[code] = (store.SignInUser, redirect);
            var query = new Dictionary<string, string> { ["code"] = code };
            if (!string.IsNullOrEmpty(request.Query["state"])) query["state"] = request.Query["state"];
            return Results.Redirect(QueryHelpers.AddQueryString(redirect, query));
        });

        app.MapPost("/connect/token", async (HttpRequest request) =>
        {
            if (!request.HasFormContentType) return Problem(400, "invalid_request");
            var form = await request.ReadFormAsync();
            if (form["grant_type"] != "authorization_code") return Problem(400, "unsupported_grant_type");
            lock (store.Gate)
            {
                // Remove makes each code single-use, as in OAuth 2.0, but codes here have no
                // lifetime and no client_id, client secret or code_verifier is checked.
                // redirect_uri is compared only when the token request sends one, whereas the
                // standard requires the match whenever the authorization request carried one,
                // which in this stub it always did.
                if (!store.Codes.Remove(form["code"].ToString(), out var issued)
                    || (!string.IsNullOrEmpty(form["redirect_uri"]) && form["redirect_uri"] != issued.RedirectUri))
                    return Problem(400, "invalid_grant");
                var access = NewToken("at_");
                store.AccessTokens[access] = issued.User;
                store.Count("tokensIssued");
                // expires_in claims 3600 seconds, but the gateway check at the top accepts any
                // token found in AccessTokens whatever its age. No refresh_token is returned, and
                // scope is echoed back as the client requested it rather than as granted.
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = access, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = form["scope"].ToString(),
                });
            }
        });
    }

    // ---------------------------------------------------------------- gateway

    private static void MapGateway(WebApplication app, Store store)
    {
        // ---- IProfileApi (ProfileApiUrl = /profile)
        app.MapGet("/profile", (HttpContext ctx) =>
        {
            lock (store.Gate)
            {
                var me = Me(ctx);
                return Json(new
                {
                    me.UserName, me.IsInternal, me.CompanyId, CompanyName = store.Data.Companies.FirstOrDefault(c => c.Id == me.CompanyId)?.Name, me.Roles,
                });
            }
        });
        app.MapGet("/profile/companies", (HttpContext ctx) =>
        {
            lock (store.Gate)
                return Json(new { Items = store.Data.Companies.Where(c => Me(ctx).Companies.Contains(c.Id)).Select(c => new { c.Id, c.Name }) });
        });
        app.MapPost("/profile/switch/companies/{companyId:guid}", (HttpContext ctx, Guid companyId) =>
        {
            lock (store.Gate)
            {
                var me = Me(ctx);
                if (!me.Companies.Contains(companyId)) return Problem(403, "not a company of this user");
                me.CompanyId = companyId;
                return Results.Ok();
            }
        });
        app.MapGet("/profile/access/{packageId:guid}", (HttpContext ctx, Guid packageId) =>
        {
            lock (store.Gate) return Json(new { HasAccess = Me(ctx).Packages.Contains(packageId) });
        });

        // ---- IPermissionsApi (PermissionUrl = /technician)
        app.MapGet("/technician/permissions", (HttpContext ctx) =>
        {
            lock (store.Gate)
            {
                var me = Me(ctx);
                return Json(new { ResetFlagSet = me.ResetFlag, AccessGroups = store.AccessGroups(me), AndroidVersion = (int?)null, AppleVersion = (int?)null });
            }
        });

        // ---- IAreaApi (AreaUrl = /areas)
        app.MapGet("/areas/technician/assigned", (HttpContext ctx) =>
        {
            lock (store.Gate)
            {
                var me = Me(ctx);
                return Json(store.OfferedAreas(me).Select(a => new
                {
                    a.Id, a.Name, Division = store.DivisionOfArea(a.Id)?.Name,
                    ItemCount = store.Data.Inventory.Count(i => i.AreaId == a.Id), IsSelected = me.Areas.Contains(a.Id),
                }));
            }
        });
        app.MapPost("/areas/technician/assign", async (HttpContext ctx) =>
        {
            var body = await Body<AreasBody>(ctx.Request);
            if (body?.Areas == null) return Problem(400, "areas required");
            lock (store.Gate)
            {
                var me = Me(ctx);
                var offered = store.OfferedAreas(me).Select(a => a.Id).ToHashSet();
                if (body.Areas.Any(id => !offered.Contains(id))) return Problem(400, "unknown area");
                // Replace this company's areas; keep the ones of the user's other companies.
                me.Areas = me.Areas.Where(id => store.CompanyOfArea(id) != me.CompanyId).Concat(body.Areas.Distinct()).ToList();
                store.Count("areaAssignments");
                return Results.Ok();
            }
        });

        // ---- IDivisionApi (DivisionUrl = /divisions)
        app.MapGet("/divisions/technician/assigned", (HttpContext ctx) =>
        {
            lock (store.Gate)
            {
                var me = Me(ctx);
                return Json(store.Data.Divisions.Where(d => d.CompanyId == me.CompanyId)
                    .Select(d => new { d.Id, d.Name, IsSelected = me.Divisions.Contains(d.Id) }));
            }
        });
        app.MapPost("/divisions/technician/assign", async (HttpContext ctx) =>
        {
            var body = await Body<DivisionsBody>(ctx.Request);
            if (body?.Divisions == null) return Problem(400, "divisions required");
            lock (store.Gate)
            {
                var me = Me(ctx);
                if (body.Divisions.Any(id => store.Data.Divisions.All(d => d.Id != id || d.CompanyId != me.CompanyId)))
                    return Problem(400, "unknown division");
                me.Divisions = me.Divisions.Where(id => store.Data.Divisions.Any(d => d.Id == id && d.CompanyId != me.CompanyId))
                    .Concat(body.Divisions.Distinct()).ToList();
                if (me.PicksDivisions)
                    me.Areas = me.Areas.Where(id => me.Divisions.Contains(store.Area(id)?.DivisionId ?? Guid.Empty)).ToList();
                store.Count("divisionAssignments");
                return Results.Ok();
            }
        });

        // ---- IAnchorApi (AnchorApiUrl = /anchors)
        app.MapGet("/anchors/available", () =>
        {
            lock (store.Gate) return Json(store.Data.Anchors.OrderBy(a => a.Order).Select(store.AnchorView));
        });

        // ---- IInventoryApi (InventoryApiUrl = /technician/inventory)
        app.MapGet("/technician/inventory/items", (HttpContext ctx) =>
        {
            lock (store.Gate)
            {
                var groups = store.AccessGroups(Me(ctx)).ToHashSet();
                return Json(store.Data.Inventory.Where(i => groups.Contains(Store.Group(i.AreaId))).Select(store.InventoryView));
            }
        });
        app.MapGet("/technician/inventory/photos/download/{inventoryItemId:guid}", (Guid inventoryItemId) =>
        {
            lock (store.Gate)
            {
                var item = store.Data.Inventory.FirstOrDefault(i => i.Id == inventoryItemId);
                return Bytes(item?.Photo == null ? null : store.Files.GetValueOrDefault(item.Photo));
            }
        });
        app.MapGet("/technician/inventory/comments/{inventoryItemId:guid}", (Guid inventoryItemId) =>
        {
            lock (store.Gate)
            {
                var item = store.Data.Inventory.FirstOrDefault(i => i.Id == inventoryItemId);
                return item == null ? Results.NotFound() : Json(item.Comments.OrderByDescending(c => c.CreatedOn));
            }
        });
        app.MapGet("/technician/inventory/content/{inventoryItemId:guid}", (Guid inventoryItemId) =>
        {
            lock (store.Gate)
            {
                var item = store.Data.Inventory.FirstOrDefault(i => i.Id == inventoryItemId);
                return item == null ? Results.NotFound() : Json(item.Contents.Select(c => new { c.Id, c.Name, c.UploadedOn, c.UploadedBy, c.ImageType }));
            }
        });
        app.MapGet("/technician/inventory/content/download/{contentId:guid}", (Guid contentId) =>
        {
            lock (store.Gate)
            {
                var content = store.Data.Inventory.SelectMany(i => i.Contents).FirstOrDefault(c => c.Id == contentId);
                return Bytes(content == null ? null : store.Files.GetValueOrDefault(content.File));
            }
        });
        app.MapGet("/technician/inventory/content/download/task/{fileId}", (string fileId) =>
        {
            lock (store.Gate) return Bytes(store.Files.GetValueOrDefault(fileId));
        });

        // ---- ITagApi (TagApiUrl = /tag)
        app.MapPost("/tag/associate/asset", async (HttpContext ctx) =>
        {
            var body = await Body<TagBody>(ctx.Request);
            if (body == null || body.TagId == Guid.Empty) return Problem(400, "tagId and assetId required");
            lock (store.Gate)
            {
                if (!Associate(store, body.TagId, body.AssetId)) return Results.NotFound();
                return Results.Ok();
            }
        });

        // ---- ILocationsApi (LocationsUrl = /technician/locations)
        app.MapPost("/technician/locations/items", async (HttpContext ctx) =>
        {
            var body = await Body<GroupsBody>(ctx.Request);
            if (body == null) return Problem(400, "body required");
            lock (store.Gate)
            {
                var groups = (body.AccessGroups ?? new()).ToHashSet(StringComparer.OrdinalIgnoreCase);
                return Json(store.Data.Locations.Where(l => groups.Contains(Store.Group(l.AreaId))).Select(store.LocationView));
            }
        });

        // ---- ITemplateApi (TemplateUrl = /technician/templates)
        app.MapGet("/technician/templates/adhoc", (HttpContext ctx) =>
        {
            lock (store.Gate)
            {
                var me = Me(ctx);
                return Json(store.Data.Templates.Where(t => t.AllowAdhoc && t.Latest && (t.CompanyId == null || t.CompanyId == me.CompanyId)));
            }
        });

        // ---- ITaskApi (TaskApiUrl = /task)
        app.MapPost("/task/queries/outstanding", async (HttpContext ctx) =>
        {
            var body = await Body<GroupsBody>(ctx.Request);
            if (body == null) return Problem(400, "body required");
            lock (store.Gate) return Json(store.OutstandingTasks(Me(ctx), body.AccessGroups).Select(store.TaskView));
        });
        app.MapPost("/task/actions/start", async (HttpContext ctx) =>
        {
            var body = await Body<IdBody>(ctx.Request);
            if (body == null) return Problem(400, "id required");
            lock (store.Gate)
            {
                var me = Me(ctx);
                var task = store.FindTask(body.Id);
                if (task == null) return Results.NotFound();
                if (task.Status is TaskItemStatus.Completed or TaskItemStatus.CanNotComplete)
                    return Problem(409, $"task is {task.Status}");
                if (task.AssignedTo != null && task.AssignedTo != me.UserName)
                    return Problem(409, $"task is held by {task.AssignedTo}");
                task.Status = TaskItemStatus.StartProgress;
                task.AssignedTo = me.UserName;
                store.Count("starts");
                return Results.Ok();
            }
        });
        app.MapPost("/task/route/position", async (HttpContext ctx) =>
        {
            var body = await Body<PositionBody>(ctx.Request);
            if (body == null) return Problem(400, "body required");
            lock (store.Gate)
            {
                var task = store.FindTask(body.Id);
                if (task == null) return Results.NotFound();
                (task.Latitude, task.Longitude) = (body.Latitude, body.Longitude);
                store.Count("positions");
                return Results.Ok();
            }
        });
        app.MapPost("/task/route/clear", async (HttpContext ctx) =>
        {
            var body = await Body<IdBody>(ctx.Request);
            if (body == null) return Problem(400, "body required");
            lock (store.Gate)
            {
                var task = store.FindTask(body.Id);
                if (task == null) return Results.NotFound();
                task.Routes.Clear();
                store.Count("routeClears");
                return Results.Ok();
            }
        });
        app.MapPost("/task/route/add", async (HttpContext ctx) =>
        {
            var body = await Body<RouteBody>(ctx.Request);
            if (body == null) return Problem(400, "body required");
            lock (store.Gate)
            {
                var task = store.FindTask(body.Id);
                if (task == null) return Results.NotFound();
                task.Routes.Add(new RoutePoint { Timestamp = body.Timestamp, Latitude = body.Latitude, Longitude = body.Longitude });
                store.Count("routesAdded");
                return Results.Ok();
            }
        });

        // ---- IExecutionApi (ExecutionUrl = /technician/tasks/execution)
        app.MapGet("/technician/tasks/execution/outstanding", (HttpContext ctx) =>
        {
            lock (store.Gate)
            {
                var me = Me(ctx);
                return Json(store.OutstandingTasks(me, store.AccessGroups(me)).Select(store.ExecutionView));
            }
        });
        app.MapPost("/technician/tasks/execution/adhoc/create", async (HttpContext ctx) =>
        {
            var body = await Body<ItemBody>(ctx.Request);
            if (body?.Item == null) return Problem(400, "item required");
            lock (store.Gate)
            {
                var me = Me(ctx);
                var item = body.Item;
                var taskId = (Guid?)item["taskId"] ?? Guid.Empty;
                var targetToken = item["taskTarget"];
                if (taskId == Guid.Empty || targetToken == null) return Problem(400, "item.taskId and item.taskTarget required");
                var targetType = ParseTarget(targetToken["type"]);
                var target = store.Target(targetType, (Guid?)targetToken["id"] ?? Guid.Empty);
                if (target == null) return Problem(400, "unknown target");
                var task = store.FindTask(taskId);
                if (task != null && !task.IsAdhocTask) return Problem(409, "a planned task has this id");
                if (task == null)
                {
                    var templateId = (Guid?)item["taskTemplateId"] ?? Guid.Empty;
                    var templateName = store.Data.Templates.FirstOrDefault(t => t.Id == templateId)?.Name ?? (string)item["taskTemplateName"];
                    var name = (string)item["taskIdentifier"] ?? $"Adhoc - {target.Identifier} - {templateName}";
                    task = new TaskState
                    {
                        Id = taskId, Identifier = name, Title = name, TemplateId = templateId, Template = templateName, IsAdhocTask = true,
                        TargetType = targetType, TargetId = target.Details.Id, Latitude = target.Latitude, Longitude = target.Longitude,
                        AreaId = target.AreaId, LocationId = target.LocationId, Status = TaskItemStatus.StartProgress, AssignedTo = me.UserName,
                        Description = store.Data.Templates.FirstOrDefault(t => t.Id == templateId)?.Explanation,
                    };
                    store.Data.Tasks.Add(task);
                    store.Count("adhocCreated");
                }
                task.ExecutionId = (Guid?)item["id"] ?? Guid.NewGuid();
                task.Execution = (JObject)item.DeepClone();
                return Results.Ok();
            }
        });
        app.MapPost("/technician/tasks/execution/complete", async (HttpContext ctx) =>
        {
            var body = await Body<ItemBody>(ctx.Request);
            if (body?.Item == null) return Problem(400, "item required");
            lock (store.Gate)
            {
                var me = Me(ctx);
                var task = store.FindTask((Guid?)body.Item["taskId"] ?? Guid.Empty) ?? store.FindTask((Guid?)body.Item["id"] ?? Guid.Empty);
                if (task == null) return Results.NotFound();
                task.Execution = (JObject)body.Item.DeepClone();
                task.Status = TaskItemStatus.Completed;
                task.AssignedTo ??= me.UserName;
                task.CompletedBy = me.UserName;
                ApplyResults(store, task);
                store.Count("completions");
                return Results.Ok();
            }
        });
        app.MapPost("/technician/tasks/execution/release", async (HttpContext ctx) =>
        {
            var body = await Body<ReleaseBody>(ctx.Request);
            if (body == null) return Problem(400, "body required");
            lock (store.Gate)
            {
                var task = store.FindTask(body.ItemTaskId);
                if (task == null) return Results.NotFound();
                if (task.Status is TaskItemStatus.Completed or TaskItemStatus.CanNotComplete) return Problem(409, $"task is {task.Status}");
                task.Status = TaskItemStatus.Outstanding;
                task.AssignedTo = null;
                store.Count("releases");
                return Results.Ok();
            }
        });
        app.MapPost("/technician/tasks/execution/can-not-complete", async (HttpContext ctx) =>
        {
            var body = await Body<CanNotBody>(ctx.Request);
            if (body == null) return Problem(400, "body required");
            lock (store.Gate)
            {
                var task = store.FindTask(body.ItemTaskId);
                if (task == null) return Results.NotFound();
                task.Status = TaskItemStatus.CanNotComplete;
                task.Reason = body.Reason;
                task.AssignedTo ??= Me(ctx).UserName;
                store.Count("canNotCompletes");
                return Results.Ok();
            }
        });
        app.MapPost("/technician/tasks/execution/content/upload", async (HttpContext ctx) =>
        {
            if (!ctx.Request.HasFormContentType) return Problem(400, "multipart form expected");
            var form = await ctx.Request.ReadFormAsync();
            var uploadId = form["uploadId"].ToString();
            var file = form.Files["file"];
            if (string.IsNullOrEmpty(uploadId) || file == null) return Problem(400, "uploadId and file parts required");
            var stored = await Read(file);
            lock (store.Gate)
            {
                store.Files[uploadId] = stored;
                store.Uploads.Add(new UploadRecord { Kind = "content", Id = uploadId, FileName = stored.FileName, ContentType = stored.ContentType, Length = stored.Bytes.Length, UserName = Me(ctx).UserName });
                store.Count("contentUploads");
            }
            return Results.Ok();
        });

        // ---- ILogApi (LogApiUrl = /technician/logs)
        foreach (var (route, kind, counter) in new[] { ("/technician/logs/entry", "logEntry", "logEntries"), ("/technician/logs/file", "logFile", "logFiles") })
        {
            app.MapPost(route, async (HttpContext ctx) =>
            {
                if (!ctx.Request.HasFormContentType) return Problem(400, "multipart form expected");
                var form = await ctx.Request.ReadFormAsync();
                var file = form.Files.FirstOrDefault();
                if (file == null) return Problem(400, "file part required");
                var stored = await Read(file);
                lock (store.Gate)
                {
                    var id = $"{kind}-{store.Counts.GetValueOrDefault(counter) + 1}";
                    store.Files[id] = stored;
                    store.Uploads.Add(new UploadRecord { Kind = kind, Id = id, FileName = stored.FileName, ContentType = stored.ContentType, Length = stored.Bytes.Length, UserName = Me(ctx).UserName });
                    store.Count(counter);
                }
                return Results.Ok();
            });
        }
    }

    private static async Task<StoredFile> Read(IFormFile file)
    {
        using var memory = new MemoryStream();
        await file.CopyToAsync(memory);
        return new StoredFile { FileName = Path.GetFileName(file.FileName), ContentType = file.ContentType, Bytes = memory.ToArray() };
    }

    private static TaskTargetEnum ParseTarget(JToken type) =>
        type?.Type == JTokenType.Integer ? (TaskTargetEnum)(int)type : Enum.Parse<TaskTargetEnum>((string)type ?? "Inventory", true);

    /// <summary>Moves a tag onto an asset (an inventory item), taking it off any other item.</summary>
    private static bool Associate(Store store, Guid tagId, Guid assetId)
    {
        var item = store.Data.Inventory.FirstOrDefault(i => i.Id == assetId);
        if (item == null) return false;
        foreach (var other in store.Data.Inventory.Where(i => i.TagId == tagId)) other.TagId = null;
        item.TagId = tagId;
        store.Count("tagAssociations");
        return true;
    }

    /// <summary>
    /// What a completed item changes on its inventory target: an AssignTag step tags it, and a Verify step
    /// on an anchor whose value was not confirmed writes the updated value. Only shown branches count.
    /// </summary>
    private static void ApplyResults(Store store, TaskState task)
    {
        if (task.TargetType != TaskTargetEnum.Inventory) return;
        var item = store.Data.Inventory.FirstOrDefault(i => i.Id == task.TargetId);
        if (item == null) return;

        void Step(JToken step)
        {
            var result = step?["executionItem"] as JObject ?? new JObject();
            var action = (string)step?["actionType"];
            var tag = (Guid?)result["tagId"];
            var anchor = (Guid?)result["anchorId"];
            var updated = (string)result["updatedValue"];
            if (action == "AssignTag" && tag is { } t && t != Guid.Empty)
                Associate(store, t, item.Id);
            if (action == "Verify" && anchor is { } a && (bool?)result["isVerified"] == false && !string.IsNullOrEmpty(updated))
                item.Anchors[a] = updated;
            foreach (var c in step?["conditionalSteps"] ?? new JArray())
                if ((bool?)c["triggered"] == true) Step(c["step"]);
            foreach (var c in step?["conditionalSections"] ?? new JArray())
                if ((bool?)c["triggered"] == true) Section(c["section"]);
        }
        void Section(JToken section)
        {
            foreach (var s in section?["steps"] ?? new JArray()) Step(s);
        }
        foreach (var s in task.Execution["sections"] ?? new JArray()) Section(s);
    }
}
