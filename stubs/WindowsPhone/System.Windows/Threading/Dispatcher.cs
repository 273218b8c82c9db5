// Stand-in for the phone's UI dispatcher (System.Windows.Threading.Dispatcher): one UI thread that runs
// what is handed to it, in order.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        private readonly Thread thread;

        internal Dispatcher()
        {
            this.thread = new Thread(this.Run) { IsBackground = true, Name = "UI" };
            this.thread.Start();
        }

        /// <summary>The last exception that a queued action threw and nothing caught.</summary>
        public static Exception UnhandledException { get; set; }

        /// <summary>
        /// Returns nothing here, where the phone's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            this.queue.Add(action);
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            this.queue.Add(() => method.DynamicInvoke(args));
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (Action action in this.queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The exception is only logged and the queue runs on; on the phone it reaches
                    // Application.UnhandledException and, if not handled there, closes the app.
                    UnhandledException = e;
                    Console.Error.WriteLine("Unhandled on the UI thread: " + e);
                }
            }
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.dispatcher.BeginInvoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
