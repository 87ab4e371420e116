namespace Lorvaren.Util.Threading
{
    /// <summary>
    /// Stopped is the default value.
    /// </summary>
    public enum ProcessingState
    {
        Stopped,
        Running,
        Stopping
    }
}
