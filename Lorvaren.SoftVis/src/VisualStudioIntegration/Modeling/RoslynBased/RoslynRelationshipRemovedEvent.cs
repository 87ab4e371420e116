/*
 * Model event that identifies a removed Roslyn relationship by its id alone.
 */
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public sealed record RoslynRelationshipRemovedEvent(
        RoslynRelationshipId RoslynRelationshipId) : ModelEventBase;
}
