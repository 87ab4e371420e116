using Lorvaren.SoftVis.Diagnostics;
using Lorvaren.SoftVis.Modeling.Roslyn.Finder;
using Lorvaren.Util;
using MoreLinq.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static Lorvaren.SoftVis.Modeling.Roslyn.Finder.WalkerProtocol;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Finds relationships between symbols.
    /// </summary>
    public sealed partial class RoslynSymbolRelationshipFinder
    {
        /// <summary>
        /// Gets the relationships of a given symbol.
        /// </summary>
        /// <param name="baseSymbol">A symbol.</param>
        /// <param name="solution">The solution to analyze.</param>
        /// <param name="cancellationToken">Can cancel the asynchronous operation.</param>
        /// <returns>Some relationships of the given symbol.</returns>
        public async IAsyncEnumerable<RoslynSymbolRelationship> GetSymbolRelationshipsAsync(
            RoslynSymbol baseSymbol, Solution solution,
            [EnumeratorCancellation]CancellationToken cancellationToken = new CancellationToken())
        {
            // Relationships hang off the symbol found in this solution, not the one passed in.
            var baseSymbolInSolution = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            // If the symbol is not found, the sequence is empty instead of failing.
            if (baseSymbolInSolution == null)
                yield break;

            // Distinct reports each closed form only once, even when it is used in many places;
            // equality follows LogicalSymbolEqualityComparer, not reference identity. The base
            // symbol must be a named type for the cast.
            await foreach (var otherNativeSymbol in GetConstructedGenericTypeSymbolsAsync(baseSymbolInSolution.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken)
                .Distinct(LogicalSymbolEqualityComparer.Instance)
                .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Each found symbol is wrapped against the same solution as the base symbol.
                var otherSymbol = _symbolFactory.Create(otherNativeSymbol, solution);
                yield return CreateSymbolRelationship(baseSymbolInSolution, otherSymbol, DirectedRelationshipTypes.ConstructedGenericType);
            }
        }

        /// <summary>
        /// Gets the relationships of a given symbol.
        /// </summary>
        /// <param name="baseSymbol">A symbol.</param>
        /// <param name="solution">The solution to analyze.</param>
        /// <param name="cancellationToken">Can cancel the asynchronous operation.</param>
        /// <returns>Some relationships of the given symbol.</returns>
        public async IAsyncEnumerable<RoslynSymbolRelationship> GetSymbolRelatedTypesAsync(RoslynSymbol baseSymbol, Solution solution,
            [EnumeratorCancellation]CancellationToken cancellationToken = new CancellationToken())
        {
            var baseSymbolInSolution = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            // If the symbol is not found, nothing is yielded.
            if (baseSymbolInSolution == null)
                yield break;
     
            // This differs from GetSymbolRelationshipsAsync only in the search it calls;
            // deduplication and cancellation work the same way.
            await foreach (var otherNativeSymbol in GetConstructedGenericTypesWithVisitorCoreAsync(baseSymbolInSolution.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken)
                .Distinct(LogicalSymbolEqualityComparer.Instance)
                .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                var otherSymbol = _symbolFactory.Create(otherNativeSymbol, solution);
                yield return CreateSymbolRelationship(baseSymbolInSolution, otherSymbol, DirectedRelationshipTypes.ConstructedGenericType);
            }
        }
    }
}
