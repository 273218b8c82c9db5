// Stand-in for the phone's System.Windows.Threading.DispatcherTimer: its Tick runs on the UI dispatcher
// every Interval while it is enabled.
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        private Timer timer;

        public event EventHandler Tick;

        /// <summary>
        /// Any Interval is taken here, negative too; the phone's timer throws
        /// ArgumentOutOfRangeException when a negative one is set.
        /// </summary>
        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return this.timer != null; }
        }

        public void Start()
        {
            this.Stop();
            Timer started = null;
            started = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (this.timer == started && this.Tick != null)
                {
                    this.Tick(this, EventArgs.Empty);
                }
            }));
            this.timer = started;
            long period = Math.Max(1, (long)this.Interval.TotalMilliseconds);
            started.Change(period, period);
        }

        public void Stop()
        {
            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }
    }
}
