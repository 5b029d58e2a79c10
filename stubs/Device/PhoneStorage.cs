// Stands in for the phone's storage behind MAUI Essentials: Preferences and SecureStorage (each one JSON file in
// the device folder) and FileSystem (app data and cache folders in the device folder).
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Device;

/// <summary>A small dictionary kept in one JSON file, written through on every change.</summary>
internal sealed class JsonFileStore<TValue>(string path)
{
    private readonly Dictionary<string, TValue> _values =
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, TValue>>(File.ReadAllText(path)) ?? [] : [];

    public T Read<T>(Func<Dictionary<string, TValue>, T> read)
    {
        lock (_values) return read(_values);
    }

    public void Change(Action<Dictionary<string, TValue>> change)
    {
        lock (_values)
        {
            change(_values);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(path + ".tmp", path, overwrite: true);
        }
    }
}

internal sealed class PhonePreferences(string path) : IPreferences
{
    // Shared name ("" for the app's own) -> key -> value as JSON.
    private readonly JsonFileStore<Dictionary<string, string>> _store = new(path);

    public bool ContainsKey(string key, string? sharedName = null) =>
        _store.Read(all => all.TryGetValue(sharedName ?? "", out var set) && set.ContainsKey(key));

    public void Remove(string key, string? sharedName = null) =>
        _store.Change(all => { if (all.TryGetValue(sharedName ?? "", out var set)) set.Remove(key); });

    public void Clear(string? sharedName = null) => _store.Change(all => all.Remove(sharedName ?? ""));

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        if (value is null)
        {
            Remove(key, sharedName);
            return;
        }

        // Any type is stored as JSON, where MAUI Preferences accepts only a fixed set of types and
        // throws NotSupportedException for others.
        var json = JsonSerializer.Serialize(value);
        _store.Change(all =>
        {
            if (!all.TryGetValue(sharedName ?? "", out var set)) all[sharedName ?? ""] = set = [];
            set[key] = json;
        });
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        var json = _store.Read(all => all.TryGetValue(sharedName ?? "", out var set) && set.TryGetValue(key, out var value) ? value : null);
        try
        {
            return json is null ? defaultValue : JsonSerializer.Deserialize<T>(json) ?? defaultValue;
        }
        catch (JsonException)
        {
            return defaultValue;
        }
    }
}

internal sealed class PhoneSecureStorage(string path) : ISecureStorage
{
    /// <summary>
    /// Values sit unencrypted in a JSON file, where MAUI SecureStorage encrypts them with the
    /// platform keystore or keychain.
    /// </summary>
    private readonly JsonFileStore<string> _store = new(path);

    public Task<string?> GetAsync(string key) => Task.FromResult(_store.Read(all => all.GetValueOrDefault(key)));

    public Task SetAsync(string key, string value)
    {
        _store.Change(all => all[key] = value);
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        var removed = false;
        _store.Change(all => removed = all.Remove(key));
        return removed;
    }

    public void RemoveAll() => _store.Change(all => all.Clear());
}

internal sealed class PhoneFileSystem : IFileSystem
{
    public PhoneFileSystem(string deviceFolder)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(deviceFolder, "files")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(deviceFolder, "cache")).FullName;
    }

    public string AppDataDirectory { get; }

    public string CacheDirectory { get; }

    // The app package's files are the ones shipped beside the running app.
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
