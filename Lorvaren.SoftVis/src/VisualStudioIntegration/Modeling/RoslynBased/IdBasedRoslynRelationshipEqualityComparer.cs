/*
 * Compares RoslynRelationship instances by Id alone, so relationships whose other members differ
 * still count as equal when their ids match. A single shared Instance serves all callers.
 */
using System.Collections.Generic;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Defines the equality of <see cref="RoslynRelationship"/>s by comparing only their Ids.
    /// </summary>
    public sealed class IdBasedRoslynRelationshipEqualityComparer : IEqualityComparer<RoslynRelationship>
    {
        public static readonly IEqualityComparer<RoslynRelationship> Instance =
            new IdBasedRoslynRelationshipEqualityComparer();

        public bool Equals(RoslynRelationship x, RoslynRelationship y)
        {
            if (x is null && y is null)
                return true;

            if (x is null || y is null)
                return false;

            return x.Id == y.Id;
        }

        public int GetHashCode(RoslynRelationship obj)
        {
            // Hashes only the Id, which matches Equals, so relationships it treats as equal fall
            // into the same hash bucket.
            return obj.Id.GetHashCode();
        }
    }
}
