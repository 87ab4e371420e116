using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.Diagramming
{
    /// <summary>
    /// Executes UI actions on the dispatcher, or queues them while a bulk operation is in progress
    /// and executes them when the bulk operation ends.
    /// </summary>
    public sealed class ModelEventQueue
    {
        private readonly ConcurrentQueue<Action> _queue;
        private int _bulkOperationDepth;
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ModelEventQueue(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _queue = new ConcurrentQueue<Action>();
        }

        /// <summary>
        /// Gets the number of queued actions.
        /// </summary>
        public int QueuedCount => _queue.Count;

        /// <summary>
        /// Gets the bulk operation depth.
        /// </summary>
        public int BulkOperationDepth => Volatile.Read(ref _bulkOperationDepth);

        /// <summary>
        /// Enqueues a UI action.
        /// </summary>
        public void Enqueue(Action uiAction)
        {
            // Outside a bulk operation the action is dispatched at once at Background priority
            // instead of being buffered.
            if (Volatile.Read(ref _bulkOperationDepth) == 0)
            {
                // Not in bulk mode — execute on the UI thread.
                _dispatcher.Invoke(uiAction, DispatcherPriority.Background);
                return;
            }

            // If the depth drops to zero after the check above, StopQueuing may already have
            // drained the queue. The check below then schedules another drain so this action still
            // runs.
            _queue.Enqueue(uiAction);

            // Check if the drain task is still needed.
            if (Volatile.Read(ref _bulkOperationDepth) == 0)
            {
                // Bulk is ending but we enqueued — ensure someone drains.
                _dispatcher.BeginInvoke(new Action(DrainQueue), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Starts queuing mode. Incoming actions will be buffered until StopQueuing.
        /// </summary>
        public void StartQueuing()
        {
            // Calls nest. Each StartQueuing needs a matching StopQueuing, and only the outermost
            // StopQueuing drains.
            _bulkOperationDepth++;
        }

        /// <summary>
        /// Stops queuing mode and processes all queued actions.
        /// </summary>
        public void StopQueuing()
        {
            if (_bulkOperationDepth <= 0)
                throw new InvalidOperationException("StopQueuing called without a matching StartQueuing.");
            _bulkOperationDepth--;
            // The drain runs on the thread that calls StopQueuing.
            if (_bulkOperationDepth == 0)
                DrainQueue();
        }

        private void DrainQueue()
        {
            // Actions enqueued during the drain are picked up by the same loop. If an action
            // throws, the drain stops and the remaining actions stay queued.
            while (_queue.TryDequeue(out var action))
                action();
        }
    }
}
