namespace Lorvaren.Util.TaskMonitoring
{
    public readonly record struct MonitoredTaskId(long Value)
    {
        public static MonitoredTaskId Create(long value) => new MonitoredTaskId(value);

        public override string ToString() => Value.ToString();
    }
}
