namespace Lorvaren.Util.TaskMonitoring
{
    public enum TaskExecutionStatus
    {
        Executing
    }
}
