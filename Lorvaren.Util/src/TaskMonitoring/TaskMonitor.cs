/*
 * Keeps a registry of background operations, each with an immutable progress record and a
 * cancellation source stored under the same id in two dictionaries guarded by one lock. Callers
 * register work with AddTask, report through UpdateTask, ResetTask or UpdateTaskStatus, and end it
 * with FinishTask, while CancelTask signals the token and then finishes the task. Each change
 * replaces the record with a copy made by a with-expression and raises the matching event after
 * the lock is released, so handlers run without the lock held. CancelAllTasksAsync keeps
 * cancelling every task of another type until none remain.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lorvaren.Util.Logging;
using Lorvaren.Util.Threading;
using Serilog.Events;

namespace Lorvaren.Util.TaskMonitoring
{
    /// <summary>
    /// Facilitates monitoring of background operations.
    /// </summary>
    public sealed class TaskMonitor : ITaskMonitor
    {
        private readonly Dictionary<MonitoredTaskId, MonitoredTask> _tasks = new Dictionary<MonitoredTaskId, MonitoredTask>();
        /// <summary>
        /// Holds an entry for the same ids as _tasks; both are added and removed together under the
        /// lock.
        /// </summary>
        private readonly Dictionary<MonitoredTaskId, CancellationTokenSource> _cancellationTokenSources = new Dictionary<MonitoredTaskId, CancellationTokenSource>();
        /// <summary>
        /// Incremented before use, so the first id handed out is 2.
        /// </summary>
        private long _nextTaskId = 1;

        private readonly object _taskCollectionLockObject = new object();

        public event System.Action<MonitoredTask> TaskAdded;
        public event System.Action<MonitoredTask> TaskUpdated;
        public event System.Action<MonitoredTaskId> TaskFinished;

        /// <summary>
        /// Returns a snapshot copied under the lock; later changes don't show in it.
        /// </summary>
        public IImmutableList<MonitoredTask> Tasks
        {
            get
            {
                lock (_taskCollectionLockObject)
                    return _tasks.Values.ToImmutableList();
            }
        }

        public MonitoredTask TryGetTask(MonitoredTaskId taskId)
        {
            lock (_taskCollectionLockObject)
                return _tasks.TryGetValue(taskId, out var monitoredTask) ? monitoredTask : null;
        }

        private CancellationTokenSource GetCancellationTokenSource(MonitoredTaskId taskId)
        {
            lock (_taskCollectionLockObject)
                return _cancellationTokenSources.TryGetValue(taskId, out var cancellationTokenSource) ? cancellationTokenSource : null;
        }

        public (MonitoredTaskId taskId, CancellationToken cancellationToken) AddTask(string taskType, int? totalItemCount = null, TaskPriority taskPriority = TaskPriority.Low, TaskExecutionStatus executionStatus = TaskExecutionStatus.Executing, string taskName = null)
        {
            // Interlocked keeps ids unique across threads without taking the lock.
            var taskId = MonitoredTaskId.Create(Interlocked.Increment(ref _nextTaskId));

            // The completed count starts at 0 only when a total is known; otherwise both counts
            // stay null. The display name falls back to the task type.
            var newTask = new MonitoredTask(taskId, taskType, totalItemCount != null ? 0 : (int?)null, totalItemCount, taskPriority, executionStatus, taskName ?? taskType);

            var cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            lock (_taskCollectionLockObject)
            {
                _tasks.Add(taskId, newTask);
                _cancellationTokenSources.Add(taskId, cancellationTokenSource);
            }

            TaskAdded?.Invoke(newTask);

            return (taskId, cancellationToken);
        }

        public void ResetTask(MonitoredTaskId taskId, int? totalItemCount = null)
        {
            MonitoredTask updatedTask;

            lock (_taskCollectionLockObject)
            {
                // TryGetTask takes the same lock again; Monitor locks are reentrant for the owning
                // thread, so this doesn't block.
                var oldTask = TryGetTask(taskId);
                if (oldTask == null)
                    return;

                // Unlike UpdateTask, a null total here clears the stored total instead of keeping
                // the old one.
                updatedTask = oldTask with { CompletedItemCount = 0, TotalItemCount = totalItemCount };
                _tasks[taskId] = updatedTask;
            }

            TaskUpdated?.Invoke(updatedTask);
        }

        public void UpdateTaskStatus(MonitoredTaskId taskId, TaskExecutionStatus executionStatus)
        {
            MonitoredTask updatedTask;

            lock (_taskCollectionLockObject)
            {
                var oldTask = TryGetTask(taskId);
                if (oldTask == null)
                    return;

                updatedTask = oldTask with { ExecutionStatus = executionStatus };
                _tasks[taskId] = updatedTask;
            }

            TaskUpdated?.Invoke(updatedTask);
        }

        public void UpdateTask(MonitoredTaskId taskId, int completedItemCount, int? totalItemCount = null)
        {
            MonitoredTask updatedTask;

            lock (_taskCollectionLockObject)
            {
                var oldTask = TryGetTask(taskId);
                if (oldTask == null)
                    return;

                // Small increments return here without storing the new count or raising
                // TaskUpdated.
                if (!IsSignificantProgressUpdate(oldTask.CompletedItemCount, oldTask.TotalItemCount, completedItemCount, totalItemCount))
                    return;

                updatedTask = oldTask with
                {
                    CompletedItemCount = completedItemCount,
                    TotalItemCount = totalItemCount ?? oldTask.TotalItemCount
                };

                _tasks[taskId] = updatedTask;
            }

            TaskUpdated?.Invoke(updatedTask);
        }

        private static bool IsSignificantProgressUpdate(int? oldCompletedItemCount, int? oldTotalItemCount, int newCompletedItemCount, int? newTotalItemCount)
        {
            var totalItemCount = newTotalItemCount ?? oldTotalItemCount;

            // Throttling applies only when a previous count exists and the total is known and
            // unchanged; a new or changed total is always treated as significant.
            if (oldCompletedItemCount.HasValue && totalItemCount.HasValue && oldTotalItemCount == totalItemCount)
            {
                var progressPercentageIncrement = newCompletedItemCount - oldCompletedItemCount;
                // Integer division: with 250 items the threshold is 2, so going from 10 to 11 is
                // dropped and 10 to 12 is kept; below 100 items the threshold is 0, so any step
                // that isn't a decrease is kept.
                var progressPercentageIncrementThreshold = totalItemCount / 100;

                if (progressPercentageIncrement < progressPercentageIncrementThreshold)
                    return false;
            }

            return true;
        }

        public void FinishTask(MonitoredTaskId taskId)
        {
            // An unknown id returns without an event, so TaskFinished fires at most once per id
            // even when FinishTask and CancelTask race.
            lock (_taskCollectionLockObject)
            {
                var cancellationTokenSource = GetCancellationTokenSource(taskId);
                if (cancellationTokenSource == null)
                    return;

                // After this a caller still holding the source gets ObjectDisposedException on
                // Cancel, which CancelTask swallows.
                cancellationTokenSource.Dispose();
                _tasks.Remove(taskId);
                _cancellationTokenSources.Remove(taskId);
            }

            TaskFinished?.Invoke(taskId);
        }

        public void CancelTask(MonitoredTaskId taskId)
        {
            CancellationTokenSource cancellationTokenSource;

            lock (_taskCollectionLockObject)
            {
                cancellationTokenSource = GetCancellationTokenSource(taskId);
                if (cancellationTokenSource == null)
                    return;
            }

            // Cancel runs outside the lock so callbacks registered on the token cannot deadlock
            // against it; FinishTask then removes the entry, returning early if it is already
            // gone. A task that finished itself meanwhile has disposed its source: nothing is
            // left to cancel.
            try
            {
                cancellationTokenSource.Cancel();
            }
            catch (System.ObjectDisposedException)
            {
            }

            FinishTask(taskId);
        }

        public async Task CancelAllTasksAsync()
        {
            using (OperationEx.Time(LogEventLevel.Information, "Cancelling all background tasks"))
            {
                var tasksToBeCancelled = GetCancellableTasks();

                // Registers itself as a high-priority task so the cancellation shows up like any
                // other; GetCancellableTasks filters its type out so it doesn't cancel itself.
                var (monitoredTaskId, _) = AddTask(nameof(CancelAllTasksAsync), null, TaskPriority.High, TaskExecutionStatus.Executing);

                try
                {
                    // Tasks added meanwhile, or not yet removed, are caught on the next pass one
                    // second later; the loop ends only when no task of another type is registered.
                    while (tasksToBeCancelled.Count > 0)
                    {
                        foreach (var task in tasksToBeCancelled)
                            CancelTask(task.Id);

                        await Task.Delay(1000);

                        tasksToBeCancelled = GetCancellableTasks();
                    }
                }
                finally
                {
                    // Runs even if cancelling throws, so this run's own entry is always removed.
                    FinishTask(monitoredTaskId);
                }
            }
        }

        /// <summary>
        /// Starts the cancellation without awaiting it.
        /// </summary>
        public void CancelAll() => CancelAllTasksAsync().FireAndForget();

        private IReadOnlyCollection<MonitoredTask> GetCancellableTasks()
        {
            // Matches by type name, so any task registered with this type, including a concurrent
            // cancel-all run, is also skipped.
            return Tasks.Where(i => i.TaskType != nameof(CancelAllTasksAsync)).ToList();
        }
    }
}
