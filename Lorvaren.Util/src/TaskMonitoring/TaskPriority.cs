namespace Lorvaren.Util.TaskMonitoring
{
    /// <summary>
    /// Low is the default value, so an unset priority means Low.
    /// </summary>
    public enum TaskPriority
    {
        Low,
        Normal,
        High
    }
}
