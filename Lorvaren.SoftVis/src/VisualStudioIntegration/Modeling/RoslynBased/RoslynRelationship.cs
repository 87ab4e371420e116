/*
 * Models a directed, stereotyped link from a source symbol to a target symbol, which can be
 * carried by a relationship symbol, and records which end it was found from. Create turns a base
 * symbol and a direction into source and target order. The constructor then derives the Id through
 * RoslynRelationshipIdFactory, and NormalizedId rebuilds that id without the relationship symbol.
 * Equality and hashing use the source, stereotype, target and relationship symbol but not
 * BaseSymbol, so the same link found from either end compares equal.
 */
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Serilog;
using System;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Represents a directed relationship between two roslyn symbols.
    /// </summary>
    public sealed class RoslynRelationship : IEquatable<RoslynRelationship>
    {
        public RoslynRelationshipId Id { get; }
        public RoslynSymbol SourceSymbol { get; }
        public RoslynSymbol TargetSymbol { get; }
        public string Stereotype { get; }
        public RoslynSymbol RelationshipSymbol { get; }

        /// <summary>
        /// The end that the relationship was discovered from; the source unless given.
        /// </summary>
        public RoslynSymbol BaseSymbol { get; }

        /// <summary>
        /// This is the end opposite BaseSymbol. For a self-relationship, where source and target
        /// share an id, it yields the target.
        /// </summary>
        public RoslynSymbol RelatedSymbol => GetRelatedSymbol(BaseSymbol.Id);

        /// <summary>
        /// The id without the relationship symbol: relationships that differ only in it (e.g. two properties of the
        /// same type) share it.
        /// </summary>
        public NormalizedRoslynRelationshipId NormalizedId
            => new NormalizedRoslynRelationshipId(RoslynRelationshipIdFactory.Create(SourceSymbol, TargetSymbol, Stereotype).ToString());

        public RoslynRelationship(
            RoslynSymbol sourceSymbol,
            RoslynSymbol targetSymbol,
            string stereotype,
            RoslynSymbol relationshipSymbol = null,
            RoslynSymbol baseSymbol = null)
        {
            SourceSymbol = sourceSymbol;
            TargetSymbol = targetSymbol;
            Stereotype = stereotype;
            RelationshipSymbol = relationshipSymbol;
            // Defaulting to the source keeps BaseSymbol non-null, which RelatedSymbol relies on.
            BaseSymbol = baseSymbol ?? sourceSymbol;

            // The Id is computed once from the constructor arguments. Because every property is
            // get-only, it never drifts from them.
            Id = RoslynRelationshipIdFactory.Create(sourceSymbol, targetSymbol, stereotype, relationshipSymbol);
        }

        public static RoslynRelationship Create(
            RoslynSymbol baseSymbol,
            RoslynSymbol relatedSymbol,
            DirectedRelationshipType directedRelationshipType,
            RoslynSymbol relationshipSymbol = null)
        {
            // With Out, the base symbol is the source. With In, the related symbol is the source
            // and the base symbol is the target.
            var sourceSymbol = directedRelationshipType.Direction == EdgeDirection.Out ? baseSymbol : relatedSymbol;
            var targetSymbol = directedRelationshipType.Direction == EdgeDirection.In ? baseSymbol : relatedSymbol;
            // BaseSymbol stays the given base either way: with base A and related B, In gives B to
            // A and Out gives A to B, and both keep A as BaseSymbol.
            return new RoslynRelationship(sourceSymbol, targetSymbol, directedRelationshipType.Stereotype,
                relationshipSymbol, baseSymbol);
        }

        public RoslynSymbol GetRelatedSymbol(RoslynSymbolId baseSymbolId)
        {
            // Any id other than the source's, even one matching neither end, returns SourceSymbol.
            // For a relationship A to B, base A gives B, base B gives A, and an unrelated C gives
            // A.
            return SourceSymbol.Id == baseSymbolId ? TargetSymbol : SourceSymbol;
        }

        public RoslynSymbol GetRelatedSymbol(EdgeDirection edgeDirection)
        {
            // Out walks from source to target, so the far end is TargetSymbol. In walks backwards
            // and yields SourceSymbol.
            switch (edgeDirection)
            {
                case EdgeDirection.Out:
                    return TargetSymbol;
                case EdgeDirection.In:
                    return SourceSymbol;
                default:
                    throw new ArgumentOutOfRangeException(nameof(edgeDirection), edgeDirection, null);
            }
        }

        public EdgeDirection? GetEdgeDirection(RoslynSymbol relatedSymbol)
        {
            // A related symbol at the source end means the edge comes in from it, hence In.
            // Because the source is checked first, a self-relationship reports In.
            if (relatedSymbol.Id == SourceSymbol.Id)
                return EdgeDirection.In;

            if (relatedSymbol.Id == TargetSymbol.Id)
                return EdgeDirection.Out;

            // A symbol that matches neither end logs a warning and yields null instead of
            // throwing.
            Log.Warning($"{this} does not contain {relatedSymbol}");
            return null;
        }

        public override string ToString() => Id.ToString();

        #region Equality

        public bool Equals(RoslynRelationship other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // RelationshipSymbol goes through the static Equals because it may be null. Two nulls
            // count as equal there.
            return SourceSymbol.Equals(other.SourceSymbol)
                   && Stereotype.Equals(other.Stereotype)
                   && TargetSymbol.Equals(other.TargetSymbol)
                   && Equals(RelationshipSymbol, other.RelationshipSymbol);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            return obj is RoslynRelationship other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same four members that Equals compares, multiplying by 397 before
                // each XOR. The unchecked block lets the products wrap instead of throwing, and a
                // null RelationshipSymbol contributes 0.
                var hashCode = SourceSymbol.GetHashCode();
                hashCode = (hashCode * 397) ^ Stereotype.GetHashCode();
                hashCode = (hashCode * 397) ^ TargetSymbol.GetHashCode();
                hashCode = (hashCode * 397) ^ (RelationshipSymbol?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public static bool operator ==(RoslynRelationship left, RoslynRelationship right)
        {
            // Two nulls compare equal and one null compares unequal before the instance Equals
            // runs.
            return Equals(left, right);
        }

        public static bool operator !=(RoslynRelationship left, RoslynRelationship right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
