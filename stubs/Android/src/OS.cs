// Stands in for Mono.Android's Android.OS: binders, the build description of the device, and the
// looper threads (the main thread and HandlerThreads) that run posted work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Product { get; set; } = "lanrino_host";
        public static string Model { get; set; } = "Host Device";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            public static string Release { get; set; } = "13";
        }
    }

    /// <summary>
    /// A thread that runs posted actions one after another. The main looper's thread starts on
    /// first use and carries a SynchronizationContext, so awaits made on it come back to it.
    /// </summary>
    public class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper s_current;
        private static readonly Lazy<Looper> s_main = new Lazy<Looper>(() => new Looper("main"));
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        internal Looper(string name)
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = name };
            Thread.Start();
        }

        public static Looper MainLooper => s_main.Value;

        public Thread Thread { get; }

        internal int Pending => _queue.Count;

        public static Looper MyLooper() => s_current;

        internal void Post(Action action) => _queue.Add(action);

        /// <summary>
        /// The thread ends; what is still queued is dropped.
        /// </summary>
        public void Quit()
        {
            _queue.CompleteAdding();
            Clear();
        }

        internal void Clear()
        {
            while (_queue.TryTake(out _))
            {
            }
        }

        private void Loop()
        {
            s_current = this;
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"[device] uncaught on {Thread.Name}: {ex}");
                }
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (MyLooper() == _looper)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                _looper.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class HandlerThread : Java.Lang.Object
    {
        private readonly string _name;

        public HandlerThread(string name)
        {
            _name = name;
        }

        public Looper Looper { get; private set; }

        public void Start()
        {
            Looper = new Looper(_name);
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public Looper Looper => _looper;

        /// <summary>
        /// After Quit, adding to the completed queue throws InvalidOperationException, whereas
        /// Android's Handler.post returns false.
        /// </summary>
        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }

        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
            // The token is ignored and the whole looper queue is emptied, including work posted by
            // other handlers. Android removes only this handler's callbacks and messages, and only
            // those matching the token unless it is null.
            _looper.Clear();
        }
    }
}
