using System.Runtime.InteropServices;
using Lorvaren.SoftVis.UI.Wpf.Views;
using Lorvaren.Util.TaskMonitoring;
using Microsoft.VisualStudio.Shell;

namespace Lorvaren.SoftVis.VisualStudioIntegration.ToolWindow
{
    /// <summary>
    /// The Visual Studio tool window that lists the background tasks of the task monitor.
    /// </summary>
    [Guid("1b6fc10b-652c-4ea3-8fdd-f369a98c0d0a")]
    public sealed class StatusMonitorToolWindow : ToolWindowPane
    {
        public StatusMonitorToolWindow(ITaskMonitor taskMonitor)
        {
            Caption = "Lorvaren SoftVis Status Monitor";

            var statusControl = new StatusControl { DataContext = taskMonitor.Tasks };
            Content = statusControl;

            // The monitor raises its events on any thread; the list is replaced on the UI thread.
            void ShowTasks() => ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                statusControl.DataContext = taskMonitor.Tasks;
            }).FileAndForget($"{nameof(StatusMonitorToolWindow)}/{nameof(ShowTasks)}");
            taskMonitor.TaskAdded += _ => ShowTasks();
            taskMonitor.TaskUpdated += _ => ShowTasks();
            taskMonitor.TaskFinished += _ => ShowTasks();
        }
    }
}
