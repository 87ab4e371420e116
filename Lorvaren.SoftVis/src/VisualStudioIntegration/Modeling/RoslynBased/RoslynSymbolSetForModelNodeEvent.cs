namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    using Lorvaren.SoftVis.Modeling.Definition;

    /// <summary>
    /// Informs listeners that a Roslyn symbol was added to a model node.
    /// </summary>
    /// <param name="ModelNodeId">Identifies the model node.</param>
    /// <param name="Symbol">The added symbol.</param>
    public sealed record RoslynSymbolSetForModelNodeEvent(ModelNodeId ModelNodeId, RoslynSymbol Symbol) : ModelEventBase;
}
