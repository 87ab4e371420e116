namespace Lorvaren.Util.TaskMonitoring
{
    public sealed record MonitoredTask(
        MonitoredTaskId Id,
        string TaskType,
        int? CompletedItemCount,
        int? TotalItemCount,
        TaskPriority Priority,
        TaskExecutionStatus ExecutionStatus,
        string TaskName);
}
