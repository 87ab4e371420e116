using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Stands in for Roslyn's SelectAsArray, which is internal in Microsoft.CodeAnalysis.
    /// </summary>
    public static class ImmutableArrayExtensions
    {
        public static ImmutableArray<TResult> SelectAsArray<TItem, TResult>(this IEnumerable<TItem> items, Func<TItem, TResult> selector)
            => items.Select(selector).ToImmutableArray();
    }
}
