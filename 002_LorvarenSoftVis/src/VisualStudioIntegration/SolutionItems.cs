namespace Lorvaren.SoftVis.VisualStudioIntegration
{
    /// <summary>
    /// Items of the solution tree (projects, folders, documents) that the host hands over, e.g. the
    /// selection of Solution Explorer.
    /// </summary>
    public sealed class SolutionItems
    {
    }
}
