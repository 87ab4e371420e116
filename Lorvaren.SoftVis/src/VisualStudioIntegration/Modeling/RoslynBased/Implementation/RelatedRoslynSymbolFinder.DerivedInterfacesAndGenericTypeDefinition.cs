/*
 * Maps a given symbol, once resolved in the solution, to closely related type symbols and wraps
 * each one as a directed relationship whose source is the resolved symbol. One method streams the
 * interfaces derived from it, and the other yields at most one link to its generic type
 * definition. Both return an empty stream when the symbol can't be resolved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Lorvaren.Util;
using static Lorvaren.Util.ObjectExtensions;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Given a roslyn symbol, it can find an other symbol that is in a really close relationship with the given symbol.
    /// </summary>
    public sealed partial class RelatedRoslynSymbolFinder : IRelatedRoslynSymbolFinder
    {
        public async IAsyncEnumerable<RoslynRelationship> GetDerivedInterfacesWithVisitorAsync(
            RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var optionalNamedTypeSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!optionalNamedTypeSymbol.HasValue)
                yield break;

            var foundSymbol = optionalNamedTypeSymbol.Value;

            // Results pass through the id-based comparer, so each derived interface produces only
            // one relationship. The same token is passed to the core call and to the enumeration.
            await foreach (var namedTypeSymbol in GetDerivedInterfacesWithVisitorCoreAsync(foundSymbol.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken)
                .Distinct(_idBasedSymbolEqualityComparer)
                .WithCancellation(cancellationToken)
                .ConfigureAwait(false))
            {
                var roslynSymbol = _roslynSymbolFactory.Create(namedTypeSymbol, solution);
                // The resolved base symbol is the source and each derived interface the target,
                // typed Subtype.
                yield return CreateRoslynRelationship(foundSymbol, roslynSymbol, DirectedRelationshipTypes.Subtype);
            }
        }

        public async IAsyncEnumerable<RoslynRelationship> GetGenericTypeDefinitionAsync(RoslynSymbol baseSymbol, Solution solution,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var optionalNamedTypeSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!optionalNamedTypeSymbol.HasValue)
                yield break;

            var foundSymbol = optionalNamedTypeSymbol.Value;

            // The resolved native symbol is treated as a named type. If it has no generic
            // definition, the stream ends empty.
            var optionalGenericTypeDefinitionSymbol = TryGetGenericTypeDefinitionCore(foundSymbol.NativeSymbol.CastTo<INamedTypeSymbol>());
            if (!optionalGenericTypeDefinitionSymbol.HasValue)
                yield break;

            var roslynSymbol = _roslynSymbolFactory.Create(optionalGenericTypeDefinitionSymbol.Value, solution);
            // The source is the resolved symbol and the target is its generic type definition.
            yield return CreateRoslynRelationship(foundSymbol, roslynSymbol, DirectedRelationshipTypes.GenericTypeDefinition);
        }
    }
}
