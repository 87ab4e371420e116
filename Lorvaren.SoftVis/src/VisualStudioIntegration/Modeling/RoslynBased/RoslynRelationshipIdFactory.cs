/*
 * Joins source symbol id, stereotype and target symbol id with '|' into a relationship id, and
 * appends a fourth part for a relationship symbol when one is given.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public static class RoslynRelationshipIdFactory
    {
        public static RoslynRelationshipId Create(
            RoslynSymbol sourceSymbol,
            RoslynSymbol targetSymbol,
            string stereotype,
            RoslynSymbol relationshipSymbol = null)
        {
            // A null part interpolates as empty, which leaves three parts.
            var relSymbolIdPart = relationshipSymbol == null ? null : $"|{relationshipSymbol.Id}";
            return new RoslynRelationshipId($@"{sourceSymbol.Id}|{stereotype}|{targetSymbol.Id}{relSymbolIdPart}");
        }
    }
}
