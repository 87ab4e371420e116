namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    using Lorvaren.SoftVis.Modeling.Definition;

    /// <summary>
    /// Informs listeners that a Roslyn symbol was removed.
    /// </summary>
    /// <param name="ModelNodeId">The node from which the symbol was removed.</param>
    public sealed record RoslynSymbolRemovedFromModelNodeEvent(ModelNodeId ModelNodeId) : ModelEventBase;
}
