// Stand-in for the device's main (UI) thread and MAUI's dispatcher on it: one thread with a
// SynchronizationContext, so awaits resume there as on Android. Not Android's Looper.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace DeviceStandIn
{
    public class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        /// <summary>Requests the app has sent and not yet had answered, on any thread.</summary>
        static int requests;

        static UiThread()
        {
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith("HttpRequestOut.Start")) Interlocked.Increment(ref requests);
                        else if (e.Key.EndsWith("HttpRequestOut.Stop")) Interlocked.Decrement(ref requests);
                    }));
            }));
        }

        class Observer<T>(Action<T> next) : IObserver<T>
        {
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        readonly BlockingCollection<Action> queue = new();
        readonly Thread thread;
        int pending, operations, waitingOnUser;

        /// <summary>Async work that waits for the user (an alert's answer) does not keep the thread busy.</summary>
        public void WaitForUser(bool waiting) => Interlocked.Add(ref waitingOnUser, waiting ? 1 : -1);

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
            DispatcherProvider.SetCurrent(this);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Phone.Print("UNHANDLED " + ex); Phone.RaiseUnhandled(ex); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread) d(state);
            else Invoke(() => d(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        void Enqueue(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception comes back to the caller.</summary>
        public void Invoke(Action action)
        {
            var done = new TaskCompletionSource();
            Enqueue(() => { try { action(); done.SetResult(); } catch (Exception ex) { done.SetException(ex); } });
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until nothing is queued here or on the thread pool (work the app hands to Task.Run), no
        /// request is out and no async void work started on the UI thread is running.
        /// </summary>
        public void WaitIdle(int timeoutMs = 15000)
        {
            var deadline = Environment.TickCount64 + timeoutMs;
            int quiet = 0;
            while (Environment.TickCount64 < deadline && quiet < 5)
            {
                Thread.Sleep(20);
                quiet = Volatile.Read(ref pending) == 0 && Volatile.Read(ref requests) == 0 && ThreadPool.PendingWorkItemCount == 0 && Volatile.Read(ref operations) - Volatile.Read(ref waitingOnUser) <= 0 ? quiet + 1 : 0;
            }
        }

        // IDispatcher
        public bool IsDispatchRequired => Thread.CurrentThread != thread;
        public bool Dispatch(Action action) { Enqueue(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Interlocked.Increment(ref pending);
            _ = Task.Delay(delay).ContinueWith(_ => { queue.Add(action); });
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer(this);

        // IDispatcherProvider
        public IDispatcher GetForCurrentThread() => this;

        class Timer : IDispatcherTimer
        {
            readonly UiThread ui;
            System.Threading.Timer timer;
            public Timer(UiThread ui) { this.ui = ui; }
            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler Tick;

            public void Start()
            {
                timer = new System.Threading.Timer(_ => ui.Dispatch(() =>
                {
                    if (!IsRepeating) Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop() { timer?.Dispose(); timer = null; }
        }
    }
}
