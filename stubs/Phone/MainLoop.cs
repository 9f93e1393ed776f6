// Stand-in for the phone's UI thread: one thread that runs queued work in order, with the
// dispatcher and synchronization context that MAUI and the app's awaits post back to.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace TennisPadel.Phone;

public class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly Thread thread;

    public MainLoop()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    public bool IsMainThread => Thread.CurrentThread == thread;

    /// <summary>Prints what the app throws on the main thread and goes on.</summary>
    public static Action<Exception> OnException { get; set; } = e => Console.WriteLine("EXCEPTION: " + e);

    private void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception e) { OnException(e); }
        }
    }

    public void Post(Action action) => queue.Add(action);

    /// <summary>Runs the action on the main thread and waits for it (its awaits go on later).</summary>
    public void Invoke(Action action)
    {
        if (IsMainThread) { action(); return; }
        using var done = new ManualResetEventSlim();
        Exception error = null;
        Post(() =>
        {
            try { action(); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        });
        done.Wait();
        if (error != null) { throw error; }
    }

    public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
    public override SynchronizationContext CreateCopy() => this;

    public bool IsDispatchRequired => !IsMainThread;
    public bool Dispatch(Action action) { Post(action); return true; }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Post(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);
    public IDispatcher GetForCurrentThread() => this;

    private class Timer : IDispatcherTimer
    {
        private readonly MainLoop loop;
        private System.Threading.Timer timer;
        public Timer(MainLoop loop) => this.loop = loop;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new System.Threading.Timer(_ => loop.Post(() =>
            {
                if (!IsRepeating) { Stop(); }
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
