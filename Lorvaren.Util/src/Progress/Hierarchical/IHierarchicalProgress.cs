namespace Lorvaren.Util.Progress.Hierarchical
{
    /// <summary>
    /// Reports the progress of tasks that can have child tasks.
    /// </summary>
    public interface IHierarchicalProgress
    {
        ProgressHandle AddRootTask(string name, TaskInitiator initiator);
        ProgressHandle AddChildTask(string name, ProgressHandle parent);
        void UpdateTask(ProgressHandle handle, int current, int maximum);
        void FinishTask(ProgressHandle handle);
    }
}
