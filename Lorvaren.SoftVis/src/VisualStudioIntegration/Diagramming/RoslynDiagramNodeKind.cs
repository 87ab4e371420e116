namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// The kinds of Roslyn diagram nodes, each shown with its own header.
    /// </summary>
    public enum RoslynDiagramNodeKind
    {
        Assembly,
        Namespace,
        Type,
        Member
    }
}
