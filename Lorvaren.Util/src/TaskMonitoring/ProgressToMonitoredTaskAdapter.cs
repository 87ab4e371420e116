/*
 * Forwards step progress to an ITaskMonitor entry so each report with a current step updates that
 * task's item counts; reports without one are ignored.
 */
using System;
using Lorvaren.Util.Progress;

namespace Lorvaren.Util.TaskMonitoring
{
    /// <summary>
    /// Responsible for passing progress updates to the task monitoring subsystem.
    /// </summary>
    public sealed class ProgressToMonitoredTaskAdapter : Progress<StepProgress>
    {
        private ITaskMonitor _taskMonitor;
        private MonitoredTaskId _monitoredTaskId;

        public ProgressToMonitoredTaskAdapter(ITaskMonitor taskMonitor, MonitoredTaskId monitoredTaskId)
        {
            _taskMonitor = taskMonitor;
            _monitoredTaskId = monitoredTaskId;
        }

        /// <summary>
        /// Overriding OnReport without calling the base skips Progress&lt;T&gt;'s posting to the
        /// captured synchronization context, so the update runs on the reporting thread and no
        /// ProgressChanged handler is raised.
        /// </summary>
        protected override void OnReport(StepProgress progressData)
        {
            if (progressData.CurrentStep.HasValue)
                _taskMonitor.UpdateTask(_monitoredTaskId, progressData.CurrentStep.Value, progressData.TotalSteps);
        }
    }
}
