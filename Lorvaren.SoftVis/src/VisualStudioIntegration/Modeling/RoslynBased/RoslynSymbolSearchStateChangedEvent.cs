/*
 * Model event that reports a symbol's new SearchState together with the model node id associated
 * with that symbol.
 */
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public sealed record RoslynSymbolSearchStateChangedEvent(
        RoslynSymbolId RoslynSymbolId,
        SearchState SearchState,
        ModelNodeId AssociatedModelNodeId)
        : ModelEventBase;
}
