// Part of the stand-in for Xamarin.Forms' Android platform: the Android main (UI) looper. One
// dedicated thread with a SynchronizationContext runs every posted action in order, so `await` in
// app code continues on it. Hosts and tests call Invoke/Post and WaitForIdle.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class UiThread
    {
        private static readonly Lazy<UiThread> s_main = new Lazy<UiThread>(() => new UiThread());

        /// <summary>The one UI thread of the process (started on first use).</summary>
        public static UiThread Main => s_main.Value;

        private readonly object _gate = new object();
        private readonly Queue<WorkItem> _queue = new Queue<WorkItem>();
        private readonly Thread _thread;
        private readonly UiContext _root;
        private readonly List<Exception> _errors = new List<Exception>();
        private readonly ManualResetEventSlim _quit = new ManualResetEventSlim(false);
        private long _epoch;
        private bool _running;
        private DateTime _lastWork = DateTime.UtcNow;

        private UiThread()
        {
            _root = new UiContext(this, 0);
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>Takes and clears the exceptions thrown by posted work since the last call (on a
        /// device they would crash the app).</summary>
        public IReadOnlyList<Exception> TakeErrors()
        {
            lock (_gate)
            {
                var list = _errors.ToArray();
                _errors.Clear();
                return list;
            }
        }

        /// <summary>Queues an action. From the UI thread it keeps the current context (its async work
        /// stays tracked by WaitForIdle); from elsewhere it runs in the untracked root context.</summary>
        public void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var ctx = IsCurrent ? SynchronizationContext.Current as UiContext ?? _root : _root;
            Enqueue(new WorkItem(_ => action(), null, ctx, background: false));
        }

        /// <summary>Queues a timer/animation tick: it runs in the root context and does not count as
        /// activity for WaitForIdle.</summary>
        internal void PostBackground(Action action) => Enqueue(new WorkItem(_ => action(), null, _root, background: true));

        /// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown here.
        /// Each call from outside starts a new tracked context: async void methods it starts (and any
        /// tracked context its continuations touch) are waited for by WaitForIdle.</summary>
        public void Invoke(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (IsCurrent)
            {
                action();
                return;
            }
            UiContext ctx;
            lock (_gate) ctx = new UiContext(this, ++_epoch);
            Run(action, ctx);
        }

        private void Run(Action action, UiContext ctx, bool background = false)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Enqueue(new WorkItem(_ =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null, ctx, background));
                done.Wait();
            }
            error?.Throw();
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>Waits until the UI thread has nothing queued, has run no work for
        /// <paramref name="quiet"/>, and no async void method of the latest Invoke is still pending
        /// (unless <paramref name="waitingForUser"/> says the app waits for the user, e.g. an open
        /// dialog). Returns false if <paramref name="timeout"/> passed first.</summary>
        public bool WaitForIdle(TimeSpan quiet, TimeSpan timeout, Func<bool> waitingForUser)
        {
            if (IsCurrent) throw new InvalidOperationException("WaitForIdle would block the UI thread");
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                bool quietNow, idle;
                lock (_gate)
                {
                    quietNow = _queue.Count == 0 && !_running && DateTime.UtcNow - _lastWork >= quiet;
                    idle = quietNow && !UiContext.AnyPending(_epoch);
                }
                if (!idle && quietNow)
                {
                    bool waiting = false;
                    Run(() => waiting = waitingForUser(), _root, background: true);
                    idle = waiting;
                }
                if (idle)
                    return true;
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(10);
            }
        }

        /// <summary>Asks the host to end (Application.Quit, the host's quit command).</summary>
        public void RequestQuit() => _quit.Set();

        public bool IsQuitRequested => _quit.IsSet;

        /// <summary>Blocks until RequestQuit.</summary>
        public void WaitForQuit() => _quit.Wait();

        private void Enqueue(WorkItem item)
        {
            lock (_gate)
            {
                _queue.Enqueue(item);
                if (!item.Background)
                    _lastWork = DateTime.UtcNow;
                Monitor.PulseAll(_gate);
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(_root);
            while (true)
            {
                WorkItem item;
                long epoch;
                lock (_gate)
                {
                    while (_queue.Count == 0)
                        Monitor.Wait(_gate);
                    item = _queue.Dequeue();
                    _running = true;
                    epoch = _epoch;
                }
                if (!item.Background && item.Context.Epoch > 0)
                    item.Context.Touch(epoch);
                SynchronizationContext.SetSynchronizationContext(item.Context);
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    lock (_gate) _errors.Add(e);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(_root);
                    lock (_gate)
                    {
                        _running = false;
                        if (!item.Background)
                            _lastWork = DateTime.UtcNow;
                    }
                }
            }
        }

        private readonly struct WorkItem
        {
            public WorkItem(SendOrPostCallback callback, object state, UiContext context, bool background)
            {
                Callback = callback;
                State = state;
                Context = context;
                Background = background;
            }

            public SendOrPostCallback Callback { get; }
            public object State { get; }
            public UiContext Context { get; }
            public bool Background { get; }
        }

        /// <summary>The UI thread's SynchronizationContext. One instance per outside Invoke (its
        /// "epoch"); it counts the async void methods started under it.</summary>
        private sealed class UiContext : SynchronizationContext
        {
            private static readonly HashSet<UiContext> s_pending = new HashSet<UiContext>();
            private readonly UiThread _owner;
            private int _outstanding;
            private long _lastEpoch;

            public UiContext(UiThread owner, long epoch)
            {
                _owner = owner;
                Epoch = epoch;
                _lastEpoch = epoch;
            }

            public long Epoch { get; }

            /// <summary>Work of this context ran during the given epoch.</summary>
            public void Touch(long epoch)
            {
                lock (s_pending) _lastEpoch = epoch;
            }

            /// <summary>Any tracked context with pending async void work that ran in this epoch.</summary>
            public static bool AnyPending(long epoch)
            {
                lock (s_pending)
                {
                    foreach (var c in s_pending)
                        if (c._lastEpoch == epoch)
                            return true;
                    return false;
                }
            }

            public override void Post(SendOrPostCallback d, object state)
                => _owner.Enqueue(new WorkItem(d, state, this, background: false));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_owner.IsCurrent)
                    d(state);
                else
                    _owner.Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted()
            {
                if (Epoch == 0) return;
                lock (s_pending)
                {
                    if (++_outstanding == 1)
                        s_pending.Add(this);
                }
            }

            public override void OperationCompleted()
            {
                if (Epoch == 0) return;
                lock (s_pending)
                {
                    if (--_outstanding <= 0)
                    {
                        _outstanding = 0;
                        s_pending.Remove(this);
                    }
                }
            }
        }
    }
}
