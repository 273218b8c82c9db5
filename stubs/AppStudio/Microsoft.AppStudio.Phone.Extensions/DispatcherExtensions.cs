// Replacement for the Microsoft.AppStudio.Phone library's Dispatcher extension (outside code, not served):
// runs an action on the dispatcher's thread; the task ends when it has run, faulted if it threw.
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Microsoft.AppStudio.Phone.Extensions
{
    public static class DispatcherExtensions
    {
        public static Task InvokeAsync(this Dispatcher dispatcher, Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
