// Stands in for Akavache (persistent key-value cache; the package is not served here): the two caches,
// their interfaces and the members the app calls. Each cache is one JSON file under the device's
// FileSystem.AppDataDirectory, read and written on every call, so what it holds survives a restart.
using System.Reactive;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Akavache;

public interface IBlobCache
{
    IObservable<Unit> Invalidate(string key);

    IObservable<IEnumerable<string>> GetAllKeys();

    IObservable<Unit> InvalidateAll();

    IObservable<Unit> Vacuum();
}

public interface ISecureBlobCache : IBlobCache
{
}

public static class BlobCache
{
    public static IBlobCache LocalMachine { get; } = new JsonFileCache("LocalMachine");

    /// <summary>
    /// In this stub, Secure is a plain unencrypted JSON file handled exactly like LocalMachine,
    /// unlike Akavache, whose Secure cache encrypts what it stores.
    /// </summary>
    public static ISecureBlobCache Secure { get; } = new JsonFileCache("Secure");
}

/// <summary>One cache: entries keyed by name, each with the type it was inserted as, an optional expiry and its value as JSON.</summary>
internal sealed class JsonFileCache(string name) : ISecureBlobCache
{
    private sealed class Entry
    {
        public string Type { get; set; } = "";
        public DateTimeOffset? Expires { get; set; }
        public string Json { get; set; } = "null";

        [JsonIgnore] public bool IsLive => Expires is not { } expires || expires > DateTimeOffset.Now;
    }

    private static readonly JsonSerializerSettings FileSettings = new() { DateParseHandling = DateParseHandling.None, Formatting = Formatting.Indented };
    private readonly object _gate = new();

    private string FilePath => Path.Combine(FileSystem.AppDataDirectory, "Akavache", name + ".json");

    public IObservable<Unit> Invalidate(string key) => BlobCacheExtensions.Run(() => Change(entries => entries.Remove(key)));

    public IObservable<IEnumerable<string>> GetAllKeys() =>
        BlobCacheExtensions.Run(() => Read(entries => (IEnumerable<string>)entries.Where(e => e.Value.IsLive).Select(e => e.Key).ToList()));

    public IObservable<Unit> InvalidateAll() => BlobCacheExtensions.Run(() => Change(entries => entries.Clear()));

    public IObservable<Unit> Vacuum() =>
        BlobCacheExtensions.Run(() => Change(entries => { foreach (var key in entries.Where(e => !e.Value.IsLive).Select(e => e.Key).ToList()) entries.Remove(key); }));

    internal void Insert<T>(string key, T value, DateTimeOffset? absoluteExpiration) =>
        Change(entries => entries[key] = new Entry { Type = TypeName<T>(), Expires = absoluteExpiration, Json = JsonConvert.SerializeObject(value) });

    internal bool TryGet<T>(string key, out T value)
    {
        var json = Read(entries => entries.TryGetValue(key, out var entry) && entry.IsLive ? entry.Json : null);
        value = json is null ? default! : JsonConvert.DeserializeObject<T>(json)!;
        return json is not null;
    }

    internal IEnumerable<T> GetAll<T>() =>
        Read(entries => entries.Values.Where(e => e.IsLive && e.Type == TypeName<T>()).Select(e => e.Json).ToList())
            .Select(json => JsonConvert.DeserializeObject<T>(json)!).ToList();

    private static string TypeName<T>() => typeof(T).FullName ?? typeof(T).Name;

    private TResult Read<TResult>(Func<Dictionary<string, Entry>, TResult> read)
    {
        lock (_gate) return read(Load());
    }

    private Unit Change(Action<Dictionary<string, Entry>> change)
    {
        lock (_gate)
        {
            var entries = Load();
            change(entries);
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(entries, FileSettings));
            File.Move(path + ".tmp", path, overwrite: true);
            return Unit.Default;
        }
    }

    private Dictionary<string, Entry> Load()
    {
        var path = FilePath;
        return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path), FileSettings) ?? [] : [];
    }
}
