/*
 * Gives actions an already finished task to return when their Execute work completes
 * synchronously.
 */
using System.Threading.Tasks;

namespace Ixmezo.PlaybackAgent
{
    public abstract class BaseAction
    {
        protected Task GetCompletedTask()
        {
            var completionSource = new TaskCompletionSource<bool>();
            completionSource.SetResult(true);
            return completionSource.Task;
        }
    }
}
