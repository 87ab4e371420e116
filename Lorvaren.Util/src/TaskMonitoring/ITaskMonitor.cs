using System;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.Util.TaskMonitoring
{
    /// <summary>
    /// Registry of background tasks: their progress, and a cancellation token for each.
    /// </summary>
    public interface ITaskMonitor
    {
        event Action<MonitoredTask> TaskAdded;
        event Action<MonitoredTask> TaskUpdated;
        event Action<MonitoredTaskId> TaskFinished;

        IImmutableList<MonitoredTask> Tasks { get; }

        (MonitoredTaskId taskId, CancellationToken cancellationToken) AddTask(string taskType, int? totalItemCount = null,
            TaskPriority taskPriority = TaskPriority.Low, TaskExecutionStatus executionStatus = TaskExecutionStatus.Executing, string taskName = null);

        void UpdateTask(MonitoredTaskId taskId, int completedItemCount, int? totalItemCount = null);
        void FinishTask(MonitoredTaskId taskId);
        Task CancelAllTasksAsync();

        /// <summary>
        /// Starts cancelling all tasks without waiting for it.
        /// </summary>
        void CancelAll();
    }
}
