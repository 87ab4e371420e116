using System;
using System.Threading;

namespace Lorvaren.Util.TaskMonitoring
{
    public static class TaskMonitorHelper
    {
        /// <summary>
        /// Adds a task when there is a monitor; without one there is no task id and no cancellation.
        /// </summary>
        public static (MonitoredTaskId? taskId, CancellationToken cancellationToken) TryAddTask(this ITaskMonitor taskMonitor,
            string taskType, int? totalItemCount = null)
        {
            if (taskMonitor == null)
                return (null, CancellationToken.None);

            return taskMonitor.AddTask(taskType, totalItemCount);
        }

        public static void Apply<T>(this T value, Action<T> action) => action(value);
    }
}
