namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    using Lorvaren.SoftVis.Modeling.Definition;

    /// <summary>
    /// Informs listeners that the state of a symbol search has changed.
    /// </summary>
    /// <param name="RoslynSymbolId">The parent symbol we want to find related symbols for.</param>
    /// <param name="DirectedRelationshipType">The direction.</param>
    /// <param name="SearchState">The new search state.</param>
    /// <param name="AssociatedModelNodeId">The ID of the model node for which the search was performed.</param>
    /// <remarks>
    /// Direction: If direction is Outgoing then related symbols that are "used by" (pointed to by an outgoing edge) the parent symbol are searched.
    /// E.g. base class/interfaces, members, referenced namespaces, method return type, method parameter types, local variable types, etc.
    /// If direction is Incoming then related symbols that "use" (points to) the parent symbol are searched.
    /// E.g. all references to types, namespaces, methods, etc. and all derived/implementing types.
    /// If direction is None then no search is performed.
    /// </remarks>
    public sealed record RelatedSymbolSearchStateChangedEvent(
            RoslynSymbolId RoslynSymbolId,
            DirectedRelationshipType DirectedRelationshipType,
            SearchState SearchState,
            ModelNodeId AssociatedModelNodeId)
        : ModelEventBase;
}
