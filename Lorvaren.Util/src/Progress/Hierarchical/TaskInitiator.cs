namespace Lorvaren.Util.Progress.Hierarchical
{
    /// <summary>
    /// Who started a task.
    /// </summary>
    public enum TaskInitiator
    {
        User
    }
}
