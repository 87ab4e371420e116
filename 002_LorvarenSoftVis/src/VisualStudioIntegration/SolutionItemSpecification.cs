namespace Lorvaren.SoftVis.VisualStudioIntegration
{
    /// <summary>
    /// Points to an item of the solution tree, e.g. one dragged from Solution Explorer.
    /// </summary>
    public sealed class SolutionItemSpecification
    {
    }
}
