namespace Ixmezo.Helpers
{
    using System.Threading.Tasks;

    /// <summary>
    /// An event that can be awaited: its task completes once Set has been called.
    /// </summary>
    public class AsyncManualResetEvent
    {
        private volatile TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Set()
        {
            this.completionSource.TrySetResult(true);
        }
    }
}
