/*
 * Finds symbols related to a given symbol and streams them as relationships: the members it
 * contains, the assemblies it references, and the assemblies that reference it. Each method first
 * resolves the base symbol against the supplied solution and ends without yielding when that
 * fails. Otherwise it wraps each related native symbol through the symbol factory and pairs it
 * with the resolved symbol under a relationship type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using static Lorvaren.Util.ObjectExtensions;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    public sealed partial class RelatedRoslynSymbolFinder : IRelatedRoslynSymbolFinder
    {
        /// <summary>
        /// EnumeratorCancellation lets a token passed to WithCancellation on the returned stream
        /// also reach this parameter.
        /// </summary>
        public async IAsyncEnumerable<RoslynRelationship> GetMembersAsync(
            RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var maybeSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken)
                .ConfigureAwait(false);

            // A symbol that cannot be located in this solution produces an empty stream rather
            // than an error.
            if (!maybeSymbol.HasValue)
                yield break;

            var actualSymbol = maybeSymbol.Value;

            foreach (var memberSymbol in GetMembersCore(actualSymbol.NativeSymbol))
            {
                // Each member is wrapped with the same solution that was used to resolve the base
                // symbol.
                var memberRoslynSymbol = _roslynSymbolFactory.Create(memberSymbol, solution);
                yield return CreateRoslynRelationship(actualSymbol, memberRoslynSymbol, CommonDirectedRelationshipTypes.Contained);
            }
        }

        public async IAsyncEnumerable<RoslynRelationship> GetReferencedAssembliesAsync(
            RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var maybeSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken)
                .ConfigureAwait(false);

            if (!maybeSymbol.HasValue)
                yield break;

            var actualSymbol = maybeSymbol.Value;

            // The base symbol is treated as an assembly here, and its referenced assemblies are
            // enumerated synchronously.
            foreach (var assemblySymbol in GetReferencedAssembliesCore(actualSymbol.NativeSymbol.CastTo<IAssemblySymbol>()))
            {
                var assemblyRoslynSymbol = _roslynSymbolFactory.Create(assemblySymbol, solution);
                yield return CreateRoslynRelationship(actualSymbol, assemblyRoslynSymbol, DirectedRelationshipTypes.ReferencedAssembly);
            }
        }

        public async IAsyncEnumerable<RoslynRelationship> GetReferencingAssembliesAsync(
            RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var maybeSymbol = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken)
                .ConfigureAwait(false);

            if (!maybeSymbol.HasValue)
                yield break;

            var actualSymbol = maybeSymbol.Value;

            // The id-based comparer removes duplicates, so an assembly that is found more than
            // once is reported only once.
            var referencingAssemblies = GetReferencingAssembliesCoreAsync(actualSymbol.NativeSymbol.CastTo<IAssemblySymbol>(), solution, cancellationToken)
                .Distinct(_idBasedSymbolEqualityComparer)
                .WithCancellation(cancellationToken)
                .ConfigureAwait(false);

            await foreach (var assemblySymbol in referencingAssemblies)
            {
                var assemblyRoslynSymbol = _roslynSymbolFactory.Create(assemblySymbol, solution);
                yield return CreateRoslynRelationship(actualSymbol, assemblyRoslynSymbol, DirectedRelationshipTypes.ReferencingAssembly);
            }
        }
    }
}
