namespace Ixmezo.Helpers
{
    using System.Threading.Tasks;

    /// <summary>
    /// An event that can be awaited: WaitAsync completes once Set has been called.
    /// </summary>
    public class AsyncManualResetEvent
    {
        private volatile TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task WaitAsync()
        {
            return this.completionSource.Task;
        }

        public void Set()
        {
            this.completionSource.TrySetResult(true);
        }
    }
}
