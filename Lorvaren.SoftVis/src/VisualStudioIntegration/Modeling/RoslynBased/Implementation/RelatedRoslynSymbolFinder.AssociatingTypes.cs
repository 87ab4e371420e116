/*
 * Finds the types whose members refer to a given type and reports each one as an associating-type
 * relationship. The public method resolves the symbol in the solution and streams members from the
 * core method, dropping duplicates. It then turns each member into a relationship from the given
 * type to the member's containing type. The core method walks every reference location of the type
 * and yields the filtered symbols declared there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using static Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.DirectedRelationshipTypes;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Calculates relationships around Roslyn symbols.
    /// </summary>
    public sealed partial class RelatedRoslynSymbolFinder : IRelatedRoslynSymbolFinder
    {
        public async IAsyncEnumerable<RoslynRelationship> GetAssociatingTypesAsync(RoslynSymbol baseSymbol,
            Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var typeDeclarationSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);

            // A symbol that cannot be found in the solution yields an empty sequence.
            if (!typeDeclarationSymbol.HasValue)
                yield break;

            var typeDeclaration = typeDeclarationSymbol.Value;

            // Duplicates are judged by the id-based comparer, so a member found at several
            // reference locations is reported once.
            var associatingMembers = GetAssociatingTypesCoreAsync(typeDeclaration.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken)
                .Distinct(_idBasedSymbolEqualityComparer)
                .ConfigureAwait(false);

            await foreach (var associatingMember in associatingMembers)
            {
                var associatingTypeDeclaration = _roslynSymbolFactory.Create(associatingMember.ContainingType, solution);
                var associatingTypeUsage = _roslynSymbolFactory.Create(associatingMember, solution);
                // The relationship points from the base type to the member's containing type, and
                // the member itself is recorded as the usage.
                yield return CreateRoslynRelationship(typeDeclaration, associatingTypeDeclaration, AssociatingType, associatingTypeUsage);
            }
        }

        private async IAsyncEnumerable<ISymbol> GetAssociatingTypesCoreAsync(INamedTypeSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // OriginalDefinition makes references to constructed generic forms count toward the
            // generic definition.
            var referenceLocations = _referenceLocationFinder.FindReferenceLocationsAsync(solution, baseSymbol.OriginalDefinition, cancellationToken)
                .WithCancellation(cancellationToken).ConfigureAwait(false);

            await foreach (var referenceLocation in referenceLocations)
            {
                var referencingSymbols = FilterReferencingSymbolsAsync(AsyncEnumerable.ToAsyncEnumerable(await referenceLocation.FindDeclaredSymbolsAsync(baseSymbol, _idBasedSymbolEqualityComparer)), baseSymbol)
                    .WithCancellation(cancellationToken).ConfigureAwait(false);

                await foreach (var referencingSymbol in referencingSymbols)
                    yield return referencingSymbol;
            }
        }
    }
}
