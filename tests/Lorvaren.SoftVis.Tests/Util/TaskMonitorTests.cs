/*
 * Checks TaskMonitor bookkeeping: progress events are raised only for steps of at least one
 * percent of the total, FinishTask raises TaskFinished and drops the task, CancelAll cancels each
 * task's token and drops it, and finishing and cancelling the same task at once does not throw.
 * Each task is registered with AddTask, which returns the id used by the later calls and the token
 * cancelled on its behalf.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util.TaskMonitoring;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Util
{
    public class TaskMonitorTests
    {
        [Fact]
        public void Update_RaisesEventOnlyForStepsOfAtLeastOnePercent_AndFinishRemovesTheTask()
        {
            var monitor = new TaskMonitor();
            var updates = 0;
            monitor.TaskUpdated += _ => updates++;
            var (taskId, _) = monitor.AddTask("Work", totalItemCount: 1000);

            // 10 of 1000 items is exactly 1%, so the event fires.
            monitor.UpdateTask(taskId, 10);
            Assert.Equal(1, updates);
            // 15 is only 5 items past the last reported 10, 0.5%, so no event.
            monitor.UpdateTask(taskId, 15);
            Assert.Equal(1, updates);
            // 20 is a full 1% step past 10, so the event fires.
            monitor.UpdateTask(taskId, 20, 1000);
            Assert.Equal(2, updates);
            Assert.Equal(20, monitor.Tasks.Single().CompletedItemCount);

            MonitoredTaskId? finished = null;
            monitor.TaskFinished += i => finished = i;
            monitor.FinishTask(taskId);
            Assert.Equal(taskId, finished);
            Assert.Empty(monitor.Tasks);
        }

        [Fact(Timeout = 10000)]
        public async Task CancelAll_EndsEveryTaskThroughItsToken_AndRemovesIt()
        {
            var monitor = new TaskMonitor();
            var (firstId, firstToken) = monitor.AddTask("First");
            var (secondId, secondToken) = monitor.AddTask("Second");
            // These delays never end on their own, so only cancellation through the tokens can
            // finish the work; the test timeout catches a hang.
            var work = Task.WhenAll(Task.Delay(Timeout.Infinite, firstToken), Task.Delay(Timeout.Infinite, secondToken));

            monitor.CancelAll();

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => work);
            Assert.DoesNotContain(monitor.Tasks, i => i.Id == firstId || i.Id == secondId);
        }

        [Fact(Timeout = 30000)]
        public async Task Cancel_OfTasksThatFinishThemselvesMeanwhile_DoesNotThrow()
        {
            var monitor = new TaskMonitor();
            // A large count makes it likely that some pairs of finish and cancel calls on the same
            // task overlap.
            var taskIds = Enumerable.Range(0, 100000).Select(_ => monitor.AddTask("Work").taskId).ToList();
            using (var barrier = new Barrier(2))
            {
                // Each task finishes itself just as it is cancelled.
                var finishing = Task.Run(() => taskIds.ForEach(i =>
                {
                    // Both threads meet at the barrier for each id, so FinishTask and CancelTask
                    // on the same task start together.
                    barrier.SignalAndWait(1000);
                    monitor.FinishTask(i);
                }));
                taskIds.ForEach(i =>
                {
                    barrier.SignalAndWait();
                    monitor.CancelTask(i);
                });
                await finishing;
            }

            Assert.Empty(monitor.Tasks);
        }
    }
}
