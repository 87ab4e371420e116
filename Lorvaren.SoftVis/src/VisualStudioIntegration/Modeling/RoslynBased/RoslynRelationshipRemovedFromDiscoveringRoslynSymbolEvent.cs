/*
 * Model event that pairs a relationship id with the id of the symbol it is being removed from.
 */
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public sealed record RoslynRelationshipRemovedFromDiscoveringRoslynSymbolEvent(
        RoslynRelationshipId RoslynRelationshipId,
        RoslynSymbolId DiscoveringRoslynSymbolId)
        : ModelEventBase;
}
