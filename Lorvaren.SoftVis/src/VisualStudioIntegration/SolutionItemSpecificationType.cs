namespace Lorvaren.SoftVis.VisualStudioIntegration
{
    /// <summary>
    /// Describes the type of a solution item specification.
    /// Note that it is not directly related to the item's physical type.
    /// </summary>
    public enum SolutionItemSpecificationType
    {
        Project,
        /// <summary>
        /// A virtual folder in the solution tree that need not exist on disk.
        /// </summary>
        SolutionFolder,
        PhysicalFile,
        PhysicalFolder
    }
}
