/*
 * Compares wrapped symbols by Id alone, unlike RoslynSymbol.Equals, which also checks solution and
 * project names, so the same symbol seen in different solutions or projects counts as one here.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    using System.Collections.Generic;

    /// <summary>
    /// Compares two Roslyn symbols based on their ID.
    /// </summary>
    public sealed class IdBasedRoslynSymbolEqualityComparer : IEqualityComparer<RoslynSymbol>
    {
        public static readonly IEqualityComparer<RoslynSymbol> Instance = new IdBasedRoslynSymbolEqualityComparer();

        public bool Equals(RoslynSymbol x, RoslynSymbol y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;

            return x.Id == y.Id;
        }

        public int GetHashCode(RoslynSymbol obj) => obj.Id.GetHashCode();
    }
}
