// Stands in for Akavache's object extension methods (the package is not served here): typed values stored
// as JSON, so every read is a copy. The work is done at the call, as callers do not always await it;
// the observable carries the result or the error (KeyNotFoundException for a missing or expired key), and
// hands it on later, from the task pool, as the package's own observables do from their background scheduler.
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Akavache;

public static class BlobCacheExtensions
{
    public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
        Run(() => { Store(blobCache).Insert(key, value, absoluteExpiration); return Unit.Default; });

    public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key) =>
        Run(() => Store(blobCache).TryGet<T>(key, out var value) ? value : throw new KeyNotFoundException($"The given key '{key}' was not present in the cache."));

    public static IObservable<IEnumerable<T>> GetAllObjects<T>(this IBlobCache blobCache) => Run(() => Store(blobCache).GetAll<T>());

    public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
    {
        async Task<T> GetOrFetch()
        {
            var store = Store(blobCache);
            if (store.TryGet<T>(key, out var cached)) return cached;
            var value = await fetchFunc();
            store.Insert(key, value, absoluteExpiration);
            return value;
        }

        Task<T> task;
        try { task = GetOrFetch(); }
        catch (Exception e) { task = Task.FromException<T>(e); }
        return task.ToObservable(TaskPoolScheduler.Default);
    }

    public static IObservable<T> GetOrCreateObject<T>(this IBlobCache blobCache, string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
        blobCache.GetOrFetchObject(key, () => Task.FromResult(fetchFunc()), absoluteExpiration);

    public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key) => blobCache.Invalidate(key);

    internal static IObservable<T> Run<T>(Func<T> work)
    {
        try { return Observable.Return(work(), TaskPoolScheduler.Default); }
        catch (Exception e) { return Observable.Throw<T>(e, TaskPoolScheduler.Default); }
    }

    private static JsonFileCache Store(IBlobCache blobCache) =>
        blobCache as JsonFileCache ?? throw new NotSupportedException("Only BlobCache.LocalMachine and BlobCache.Secure are stood in for.");
}
