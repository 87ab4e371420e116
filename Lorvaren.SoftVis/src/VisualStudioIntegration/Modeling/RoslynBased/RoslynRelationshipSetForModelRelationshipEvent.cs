/*
 * Model event that links a model relationship id to a full RoslynRelationship and to the id of the
 * symbol that discovered it.
 */
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public sealed record RoslynRelationshipSetForModelRelationshipEvent(
        ModelRelationshipId ModelRelationshipId,
        RoslynRelationship RoslynRelationship,
        RoslynSymbolId DiscoveringRoslynSymbolId)
        : ModelEventBase;
}
