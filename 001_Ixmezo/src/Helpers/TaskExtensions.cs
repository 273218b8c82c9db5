namespace Ixmezo.Helpers
{
    using System.Threading.Tasks;

    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without waiting for it; its failure is observed so it is not rethrown.
        /// </summary>
        public static void IgnoreResult(this Task task)
        {
            task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
