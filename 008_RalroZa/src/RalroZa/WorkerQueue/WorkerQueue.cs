/*
 * Runs queued work items in arrival order, one at a time, on a single background thread that
 * Initialise starts and the first EnqueueWorkerItem triggers. Enqueue and Dequeue share a lock on
 * the queue and keep a manual-reset event set exactly while items remain, so the thread's 50 ms
 * waits wake as soon as work arrives. Exceptions from an item are swallowed so the loop keeps
 * going.
 */
namespace RalroZa.WorkerQueue {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Microsoft.Phone.Shell;
    using RalroZa.WorkerQueue.WorkerQueueItems;

    public class WorkerQueue {
        private static object initialiseLock = new object();
        private static readonly int workertimesliceWaitForCommandMilliseconds = 50;
        private static Queue<WorkerQueueItem> queue;
        private static ManualResetEvent queueHasItemsEvent;
        private static WorkerQueue workerQueue;
        private static Thread workerQueueThread;

        internal static void Initialise() {
            queueHasItemsEvent = new ManualResetEvent(false);
            queue = new Queue<WorkerQueueItem>();
            workerQueue = new WorkerQueue();
            workerQueueThread = new Thread(WorkerWorkerThread) {
                Name = "Worker Thread"
            };
            workerQueueThread.Start();
        }


        /// <summary>
        /// Double-checked start: the outer null test skips the lock once initialised, and the inner
        /// one stops two first callers from each creating a queue and thread.
        /// </summary>
        internal static void EnqueueWorkerItem(WorkerQueueItem element) {
            if (queue == null) {
                lock (initialiseLock) {
                    if (queue == null) {
                        Initialise();
                    }
                }
            }
            Enqueue(element);
        }

        private static WorkerQueueItem Dequeue() {
            WorkerQueueItem elem = null;
            lock (queue) {
                if (queue.Count > 0) {
                    elem = queue.Dequeue();
                    // Reset only when the last item leaves, so the worker's next wait blocks
                    // instead of looping over an empty queue.
                    if (queue.Count == 0) {
                        queueHasItemsEvent.Reset();
                    }
                }
            }
            return elem;
        }

        private static void Enqueue(WorkerQueueItem elem) {
            lock (queue) {
                queue.Enqueue(elem);
                // Setting only on the empty-to-one transition is enough, because the event stays
                // set until Dequeue drains the queue.
                if (1 == queue.Count) {
                    queueHasItemsEvent.Set();
                }
            }
        }

        private static void WorkerWorkerThread() {
            try {
                // This is the main worker thread.
                while (true) {
                    // When nothing is signalled, the wait times out after 50 ms and the loop
                    // simply waits again.
                    if (queueHasItemsEvent.WaitOne(TimeSpan.FromMilliseconds(workertimesliceWaitForCommandMilliseconds))) {
                        try {
                            var element = Dequeue();
                            element.Run();
                        } catch (Exception) {
                            // ignored
                        }
                    }
                }
            } catch (Exception) {
                // ignored
            }
        }
    }
}
