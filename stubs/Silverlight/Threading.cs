// Stands in for the Silverlight runtime's System.Windows.Threading: the one UI thread and its timers.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// The UI thread: it runs the queued actions one by one. While it runs, SynchronizationContext.Current posts to it,
    /// so the BCL's event-based calls (WebClient) raise their events here as in the plug-in.
    /// </summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        internal Dispatcher()
        {
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public void BeginInvoke(Action a)
        {
            _queue.Add(a);
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // The plug-in reports what the application left unhandled, and goes on.
                    Console.Error.WriteLine(ex);
                }
            }
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        internal DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(() => d(state));
        }
    }

    /// <summary>
    /// Ticks on the UI thread every Interval from Start until Stop; Start again restarts the interval.
    /// </summary>
    public class DispatcherTimer
    {
        private Timer _timer;
        private int _generation;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            int generation = _generation;
            TimeSpan period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            _timer = new Timer(state => Deployment.UiThread.BeginInvoke(() =>
            {
                // A tick queued before Stop or a later Start is dropped.
                if (generation == _generation && Tick != null)
                {
                    Tick(this, EventArgs.Empty);
                }
            }), null, period, period);
        }

        public void Stop()
        {
            _generation++;
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
