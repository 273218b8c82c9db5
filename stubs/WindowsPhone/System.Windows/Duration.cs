// Stand-in for the phone's System.Windows.Duration.
namespace System.Windows
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            this.TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }
}
