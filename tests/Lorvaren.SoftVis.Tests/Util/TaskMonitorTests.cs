using System.Linq;
using System.Threading.Tasks;
using Lorvaren.Util.TaskMonitoring;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Util
{
    public class TaskMonitorTests
    {
        [Fact]
        public void Update_RaisesEventOnlyForStepsOfAtLeastOnePercent_AndResetAndFinishWork()
        {
            var monitor = new TaskMonitor();
            var updates = 0;
            monitor.TaskUpdated += _ => updates++;
            var (taskId, _) = monitor.AddTask("Work", totalItemCount: 1000);

            monitor.UpdateTask(taskId, 10);
            Assert.Equal(1, updates);
            monitor.UpdateTask(taskId, 15);
            Assert.Equal(1, updates);
            monitor.UpdateTask(taskId, 20, 1000);
            Assert.Equal(2, updates);
            Assert.Equal(20, monitor.TryGetTask(taskId).CompletedItemCount);

            monitor.ResetTask(taskId, 50);
            Assert.Equal(0, monitor.TryGetTask(taskId).CompletedItemCount);
            Assert.Equal(50, monitor.TryGetTask(taskId).TotalItemCount);

            MonitoredTaskId? finished = null;
            monitor.TaskFinished += i => finished = i;
            monitor.FinishTask(taskId);
            Assert.Equal(taskId, finished);
            Assert.Null(monitor.TryGetTask(taskId));
        }

        [Fact]
        public async Task Cancel_CancelsTheTokenAndRemovesTheTask_CancelAllCancelsEveryTask()
        {
            var monitor = new TaskMonitor();
            var (firstId, firstToken) = monitor.AddTask("First");
            monitor.CancelTask(firstId);
            Assert.True(firstToken.IsCancellationRequested);
            Assert.Empty(monitor.Tasks);

            var (_, secondToken) = monitor.AddTask("Second");
            var (_, thirdToken) = monitor.AddTask("Third");
            await monitor.CancelAllTasksAsync();
            Assert.True(secondToken.IsCancellationRequested && thirdToken.IsCancellationRequested);
            Assert.Empty(monitor.Tasks);

            var (_, fourthToken) = monitor.AddTask("Fourth");
            monitor.CancelAll();
            await Task.Delay(200);
            Assert.True(fourthToken.IsCancellationRequested);
            Assert.DoesNotContain(monitor.Tasks, i => i.TaskType == "Fourth");
        }
    }
}
