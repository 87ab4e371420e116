namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// The symbols related to a symbol through one directed relationship type.
    /// </summary>
    public sealed record RoslynSymbolNeighborhood(RoslynSymbolId RoslynSymbolId, DirectedRelationshipType DirectedRelationshipType);
}
