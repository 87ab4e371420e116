/*
 * Resolves a modeled symbol in a Roslyn solution and streams related symbols as async sequences,
 * which callers consume lazily and can cancel through each method's token. The base-class and
 * interface methods follow one path: re-find the symbol in the solution, read its native symbol as
 * a named type, wrap each related Roslyn type through the symbol factory, and pair it with the
 * source symbol in a relationship. The derived-type search instead walks reference locations of a
 * generic definition and yields constructed generic types that are modeled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>Finds relationships connected to a symbol.</summary>
    public sealed partial class RoslynSymbolRelationshipFinder
    {
        /// <summary>
        /// Shows the base-type of a symbol.
        /// </summary>
        public async IAsyncEnumerable<RoslynSymbolRelationship> GetBaseSymbolsAsync(RoslynSymbol baseSymbol,
            Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // When the symbol can't be resolved in this solution, the sequence ends empty rather
            // than failing.
            var symbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (symbol == null)
                yield break;

            // Each native base class is wrapped against the same solution before it is paired with
            // the source symbol.
            foreach (var nativeBaseType in GetBaseClassesCore(symbol.NativeSymbol.CastTo<INamedTypeSymbol>()))
            {
                var typeSymbol = _roslynSymbolFactory.Create(nativeBaseType, solution);
                yield return CreateSymbolRelationship(symbol, typeSymbol, DirectedRelationshipTypes.BaseType);
            }
        }

        /// <summary>
        /// Shows the interfaces of a symbol.
        /// </summary>
        public async IAsyncEnumerable<RoslynSymbolRelationship> GetBaseInterfacesAsync(RoslynSymbol baseSymbol,
            Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var symbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (symbol == null)
                yield break;

            // Each interface goes through the same wrap-and-pair step as the base classes above.
            foreach (var nativeInterfaceType in GetBaseInterfacesCore(symbol.NativeSymbol.CastTo<INamedTypeSymbol>()))
            {
                var typeSymbol = _roslynSymbolFactory.Create(nativeInterfaceType, solution);
                yield return CreateSymbolRelationship(symbol, typeSymbol, DirectedRelationshipTypes.BaseType);
            }
        }

        /// <summary>
        /// Finds the modeled constructed generic types that are created from a generic type definition.
        /// </summary>
        public async IAsyncEnumerable<INamedTypeSymbol> GetDerivedTypes(INamedTypeSymbol baseSymbol, Solution solution,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Only generic type definitions have constructed forms, so any other symbol ends the
            // sequence at once.
            if (!baseSymbol.IsGenericTypeDefinition())
                yield break;

            // The search starts from OriginalDefinition and is read lazily by the loop below.
            var referenceLocations = _syntaxBasedRelatedSymbolFinder.FindReferenceLocationsAsync(solution,
                baseSymbol.OriginalDefinition, cancellationToken);

            await foreach (var referenceLocation in referenceLocations.ConfigureAwait(false))
            {
                // Locations that don't resolve to a named type are skipped.
                var typeSymbol = await referenceLocation.TryGetTypeSymbolAsync().ConfigureAwait(false);
                if (typeSymbol is INamedTypeSymbol namedTypeSymbol)
                {
                    var normalizedNamedTypeSymbol = namedTypeSymbol.Normalize();
                    // Open forms and types outside the modeled namespaces are dropped; nothing
                    // removes repeats, so a type referenced at several locations is yielded each
                    // time.
                    if (normalizedNamedTypeSymbol.IsConstructedGenericType() &&
                        _modeledNamespaces.IsModeledSymbol(normalizedNamedTypeSymbol))
                    {
                        yield return normalizedNamedTypeSymbol;
                    }
                }
            }
        }
    }
}
