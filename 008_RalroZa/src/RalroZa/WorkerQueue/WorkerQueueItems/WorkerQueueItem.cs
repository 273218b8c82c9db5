namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using Helpers;
    using RalroZa.Models;

    /// <summary>
    /// Base for every queued service call; subclasses do their work in Run on the worker thread.
    /// </summary>
    public abstract class WorkerQueueItem {
        public abstract void Run();

        /// <summary>
        ///     Add this item to the worker queue.
        /// </summary>
        public void Enqueue() {
            // The first item ever enqueued also starts the worker thread.
            WorkerQueue.EnqueueWorkerItem(this);
        }
    }
}
