/*
 * Produces async streams of relationships for a Roslyn symbol: its chain of containers, and the
 * constructed generic types of a generic type, found by either of two search routines. Each method
 * first resolves the given symbol in the supplied solution and yields nothing when that fails.
 * Every target symbol is wrapped by _roslynSymbolFactory for the same solution and paired with its
 * source by CreateRoslynRelationship. The two constructed-type methods share one shape and differ
 * only in which core enumerator supplies the symbols.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Lorvaren.Util;
    using Microsoft.CodeAnalysis;
    using static Lorvaren.SoftVis.Modeling.Definition.CommonDirectedRelationshipTypes;

    /// <summary>
    /// Default implementation of <see cref="IRelatedRoslynSymbolFinder"/>.
    /// </summary>
    public sealed partial class RelatedRoslynSymbolFinder : IRelatedRoslynSymbolFinder
    {
        public async IAsyncEnumerable<RoslynRelationship> GetContainersAsync(RoslynSymbol baseSymbol,
            Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var maybeContainerRoslynSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!maybeContainerRoslynSymbol.HasValue)
                yield break;

            var containerRoslynSymbol = maybeContainerRoslynSymbol.Value;

            // Each relationship links the symbol reached so far to the next container that
            // GetContainersCore produces, so consecutive relationships share an end instead of all
            // starting at the resolved symbol.
            foreach (var containerSymbol in GetContainersCore(containerRoslynSymbol.NativeSymbol))
            {
                var newContainer = _roslynSymbolFactory.Create(containerSymbol, solution);
                yield return CreateRoslynRelationship(containerRoslynSymbol, newContainer, Container);
                // Advancing the source here is what builds the chain; without it every Container
                // relationship would start at the resolved symbol.
                containerRoslynSymbol = newContainer;
            }
        }

        public async IAsyncEnumerable<RoslynRelationship> GetConstructedGenericTypesAsync(RoslynSymbol baseSymbol,
            Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var maybeGenericParentRoslynSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!maybeGenericParentRoslynSymbol.HasValue)
                yield break;

            var genericParentRoslynSymbol = maybeGenericParentRoslynSymbol.Value;
            // The native symbol is cast to INamedTypeSymbol, so the resolved symbol is expected to
            // be a named type. Duplicates from the core enumerator are dropped by the id-based
            // comparer, and WithCancellation passes the token to the distinct stream as well.
            await foreach (var constructedTypeSymbol in GetConstructedGenericTypeSymbolsAsync(
                    genericParentRoslynSymbol.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken).Distinct(_idBasedSymbolEqualityComparer).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                var newRoslynSymbol = _roslynSymbolFactory.Create(constructedTypeSymbol, solution);
                // Unlike the container chain, every relationship here starts at the same generic
                // parent.
                yield return CreateRoslynRelationship(genericParentRoslynSymbol, newRoslynSymbol, DirectedRelationshipTypes.ConstructedGenericType);
            }
        }

        public async IAsyncEnumerable<RoslynRelationship> GetConstructedGenericTypesWithVisitorAsync(RoslynSymbol baseSymbol,
            Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var maybeGenericParentRoslynSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!maybeGenericParentRoslynSymbol.HasValue)
                yield break;

            var genericParentRoslynSymbol = maybeGenericParentRoslynSymbol.Value;
            // Same pipeline as GetConstructedGenericTypesAsync; only the core enumerator that
            // finds the constructed types differs.
            await foreach (var constructedTypeSymbol in GetConstructedGenericTypesWithVisitorCoreAsync(
                    genericParentRoslynSymbol.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken).Distinct(_idBasedSymbolEqualityComparer).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                var newRoslynSymbol = _roslynSymbolFactory.Create(constructedTypeSymbol, solution);
                yield return CreateRoslynRelationship(genericParentRoslynSymbol, newRoslynSymbol,
                    DirectedRelationshipTypes.ConstructedGenericType);
            }
        }
    }
}
