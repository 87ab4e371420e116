namespace Lorvaren.SoftVis.VisualStudioIntegration
{
    /// <summary>
    /// Points to an item of the solution tree, e.g. one dragged from Solution Explorer: a project
    /// or a physical file or folder by its full path, a solution folder by its name.
    /// </summary>
    public sealed record SolutionItemSpecification(SolutionItemSpecificationType Type, string Path);
}
