// Stands in for the phone's main (UI) thread and MAUI's dispatcher on it: one thread with a SynchronizationContext
// running posted work in order. An exception escaping to it (as from an async void handler) is logged as unhandled
// and the loop goes on.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Pelrolia.Field.Device;

public sealed class PhoneMainThread : SynchronizationContext
{
    private readonly BlockingCollection<Action> _work = [];
    private readonly List<Exception> _unhandled = [];
    private readonly Thread _thread;

    internal PhoneMainThread()
    {
        Dispatcher = new PhoneDispatcher(this);
        _thread = new Thread(Loop) { IsBackground = true, Name = "Phone main thread" };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    public IDispatcher Dispatcher { get; }

    /// <summary>The exceptions that escaped to the main thread since the device was installed.</summary>
    public IReadOnlyList<Exception> UnhandledExceptions
    {
        get { lock (_unhandled) return _unhandled.ToList(); }
    }

    public void Post(Action work) => _work.Add(work);

    public override void Post(SendOrPostCallback d, object? state) => Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsCurrent) d(state);
        else RunAsync(() => d(state)).GetAwaiter().GetResult();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the work on the main thread; the task ends with it, with its result or its exception.</summary>
    public Task RunAsync(Action work) => RunAsync(() => { work(); return true; });

    public Task RunAsync(Func<Task> work) => RunAsync(async () => { await work(); return true; });

    public Task<T> RunAsync<T>(Func<T> work) => RunAsync(() => Task.FromResult(work()));

    public Task<T> RunAsync<T>(Func<Task<T>> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(async () =>
        {
            try { done.SetResult(await work()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task;
    }

    internal void ClearUnhandledExceptions()
    {
        lock (_unhandled) _unhandled.Clear();
    }

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _work.GetConsumingEnumerable())
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                lock (_unhandled) _unhandled.Add(e);
                Console.Error.WriteLine($"Unhandled exception on the phone's main thread: {e}");
            }
        }
    }
}

internal sealed class PhoneDispatcher(PhoneMainThread mainThread) : IDispatcher
{
    public bool IsDispatchRequired => !mainThread.IsCurrent;

    public bool Dispatch(Action action)
    {
        mainThread.Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => mainThread.Post(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new PhoneDispatcherTimer(mainThread);
}

/// <summary>The phone has one UI thread: every thread's dispatcher is the main thread's.</summary>
internal sealed class PhoneDispatcherProvider(IDispatcher dispatcher) : IDispatcherProvider
{
    public IDispatcher GetForCurrentThread() => dispatcher;
}

internal sealed class PhoneDispatcherTimer(PhoneMainThread mainThread) : IDispatcherTimer
{
    private Timer? _timer;

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning => _timer is not null;

    public event EventHandler? Tick;

    public void Start()
    {
        if (IsRunning) return;
        var interval = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
        Timer? timer = null;
        timer = _timer = new Timer(_ => mainThread.Post(() => OnTick(timer!)));
        timer.Change(interval, IsRepeating ? interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }

    private void OnTick(Timer timer)
    {
        if (_timer != timer) return;
        if (!IsRepeating) Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }
}
