using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BitFaster.Caching.Lru;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.FindRelatedSymbolVisitors;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using MoreLinq;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Finds various types of related symbols (i.e. associated and generic).
    /// </summary>
    public sealed partial class RelatedRoslynSymbolFinder : IRelatedRoslynSymbolFinder
    {
        public async IAsyncEnumerable<RoslynRelationship> GetAssociatedAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken))
        {
            // The resolved symbol is taken as a type symbol, so the base must be a type.
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            // One relationship per relationship symbol: if two associations go through members
            // that are equal under the id-based comparer, only the first is kept.
            foreach (var (typeSymbol, symbol) in GetAssociatedTypesCore(baseSymbolMaybe.Value.NativeSymbol.CastTo<ITypeSymbol>())
                .DistinctBy(i => i.Item2, _idBasedSymbolEqualityComparer))
            {
                var relatedSymbol = _roslynSymbolFactory.Create(typeSymbol, solution);
                var relationshipSymbol = _roslynSymbolFactory.Create(symbol, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, relatedSymbol, DirectedRelationshipTypes.AssociatedType, relationshipSymbol);
            }
        }

        private IAsyncEnumerable<INamedTypeSymbol> GetConstructedGenericTypeSymbolsAsync(INamedTypeSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only generic type definitions can have constructed types; anything else yields an
            // empty sequence.
            if (!baseSymbol.IsGenericTypeDefinition())
                return AsyncEnumerable.Empty<INamedTypeSymbol>();

            // Each derived type is mapped back to the definition it was constructed from. Several
            // constructions of the same generic then collapse before the costlier descendant
            // check.
            return solution
                .FindReferencesAndGetDerivedTypesAsync(baseSymbol, cancellationToken)
                .SelectAsArray(i => i.ConstructedFrom.Normalize())
                .Distinct()
                .Where(i => i.IsDescendantTypeOf(baseSymbol, _idBasedSymbolEqualityComparer))
                .ToAsyncEnumerable();
        }

        public async IAsyncEnumerable<RoslynRelationship> GetConstructedGenericTypesWithVisitorAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            // Visitor-based variant: matches come from walking the solution rather than from
            // derived-type lookup.
            await foreach (var symbol in GetConstructedGenericTypesWithVisitorCoreAsync(baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken))
            {
                var relatedSymbol = _roslynSymbolFactory.Create(symbol, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, relatedSymbol, DirectedRelationshipTypes.ConstructedType);
            }
        }

        private IAsyncEnumerable<ISymbol> GetConstructedGenericTypesWithVisitorCoreAsync(INamedTypeSymbol baseSymbol, Solution solution, CancellationToken cancellationToken)
        {
            // Same guard as the reference-based variant: a type that is not a generic definition
            // produces no results.
            if (!baseSymbol.IsGenericTypeDefinition())
                return Enumerable.Empty<ISymbol>().ToAsyncEnumerable();

            return solution
                .ExecuteRelatedSymbolFinderVisitorAsync(baseSymbol, i => new ConstructedTypesFinderVisitor(i, _roslynSymbolToModelTranslator), cancellationToken);
        }

        public async IAsyncEnumerable<RoslynRelationship> GetGenericTypeArgumentsAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            var baseTypeSymbol = baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>();

            foreach (var typeArgument in GenericTypeArgumentsCore(baseTypeSymbol))
            {
                var relatedSymbol = _roslynSymbolFactory.Create(typeArgument, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, relatedSymbol, DirectedRelationshipTypes.GenericTypeArgument);
            }
        }

        private IEnumerable<INamedTypeSymbol> GenericTypeArgumentsCore(INamedTypeSymbol baseSymbol)
        {
            // Only constructed generic types have type arguments to report; a definition or a
            // non-generic type yields nothing.
            if (!baseSymbol.IsConstructedGenericType())
                return Enumerable.Empty<INamedTypeSymbol>();

            // Only named type arguments survive. Type parameters and array types are dropped, so
            // Dictionary<string, T[]> contributes only string, and only if it is modeled.
            return baseSymbol.TypeArguments.OfType<INamedTypeSymbol>().Select(i => i.Normalize()).Where(_roslynSymbolToModelTranslator.IsModeledSymbol);
        }

        public async IAsyncEnumerable<RoslynRelationship> GetUsagesAsTypeArgumentAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            await foreach (var usage in GetUsagesAsTypeArgumentCoreAsync(baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken))
            {
                // A usage that cannot be resolved in the current solution is skipped rather than
                // ending the enumeration.
                var maybeRelatedSymbol = await usage.TryFindInSolutionAsync(_roslynSymbolFactory, cancellationToken).ConfigureAwait(false);
                if (!maybeRelatedSymbol.HasValue)
                    continue;

                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, maybeRelatedSymbol.Value, DirectedRelationshipTypes.GenericTypeArgument);
            }
        }

        private async IAsyncEnumerable<INamedTypeSymbol> GetUsagesAsTypeArgumentCoreAsync(INamedTypeSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = new CancellationToken())
        {
            bool IsImplementingRequestedInterface(INamedTypeSymbol i) => i.IsInterfaceOf(baseSymbol, _idBasedSymbolEqualityComparer);
            bool IsExtendingRequestedType(INamedTypeSymbol i) => i.IsImplementerOf(baseSymbol, _idBasedSymbolEqualityComparer);

            var findAndProjectSymbolAsync = findAndProjectSymbolAsyncFunc(solution, cancellationToken);

            // Interfaces get two passes. Distinct applies within a single pass only, so a type
            // matched by both passes is yielded once per pass.
            if (baseSymbol.TypeKind == TypeKind.Interface)
            {
                await foreach (var i in findAndProjectSymbolAsync(IsImplementingRequestedInterface))
                    yield return i;
            }

            await foreach (var i in findAndProjectSymbolAsync(IsExtendingRequestedType))
                yield return i;
        }

        private Func<Func<INamedTypeSymbol, bool>, IAsyncEnumerable<INamedTypeSymbol>> findAndProjectSymbolAsyncFunc(Solution solution, CancellationToken cancellationToken)
        {
            // The same pipeline runs for each filter. Normalizing happens before Distinct, so
            // several derived symbols that normalize to one are deduplicated. The inner Distinct
            // removes repeats only within one derived class.
            return filter =>
                solution.FindAllDerivedTypesInSolutionAsync(filter, cancellationToken)
                    .SelectAsArray(i => i.Normalize())
                    .Distinct()
                    .Where(_roslynSymbolToModelTranslator.IsModeledSymbol)
                    .SelectMany(derivedClassSymbol => derivedClassSymbol
                        .GetReferencedTypeSymbolsFromRegularProperties()
                        .Where(c => c.isInBaseTypeNamespace)
                        .Where(c => _idBasedSymbolEqualityComparer.Equals(baseSymbol, c.baseSymbolOfDerivedClass))
                        .Select(c => c.referencedSymbol)
                        .Where(_roslynSymbolToModelTranslator.IsModeledSymbol)
                        .Distinct())
                    .ToAsyncEnumerable();
        }

        public async IAsyncEnumerable<RoslynRelationship> GetUsagesAsTypeArgumentWithVisitorAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            // Visitor-based variant of the usage search. Each symbol from the visitor is wrapped
            // directly, without a second solution lookup.
            await foreach (var symbol in GetUsagesAsTypeArgumentWithVisitorCoreAsync(baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken))
            {
                var relatedSymbol = _roslynSymbolFactory.Create(symbol, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, relatedSymbol, DirectedRelationshipTypes.GenericTypeArgument);
            }
        }

        private IAsyncEnumerable<ISymbol> GetUsagesAsTypeArgumentWithVisitorCoreAsync(INamedTypeSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default(CancellationToken))
        {
            return solution
                .ExecuteRelatedSymbolFinderVisitorAsync(baseSymbol, i => new UsagesAsTypeArgumentFinderVisitor(i, _roslynSymbolToModelTranslator), cancellationToken);
        }

        public async IAsyncEnumerable<RoslynRelationship> GetReferencedAssembliesAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            // The resolved symbol is taken as an assembly, so these finders expect an
            // assembly-level base.
            var baseAssemblySymbol = baseSymbolMaybe.Value.NativeSymbol.CastTo<IAssemblySymbol>();

            foreach (var assemblySymbol in GetReferencedAssembliesCore(baseAssemblySymbol))
            {
                var relatedSymbol = _roslynSymbolFactory.Create(assemblySymbol, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, relatedSymbol, DirectedRelationshipTypes.ReferencedAssembly);
            }
        }

        private IEnumerable<IAssemblySymbol> GetReferencedAssembliesCore(IAssemblySymbol baseSymbol)
        {
            // Using distinct here eliminates the several referenced modules of the same (the Roslyn API's perspective) assembly.
            // This also have a negative side effect when two compilation objects contains different version symbols of the same library.

            return baseSymbol.Modules
                .SelectMany(i => i.ReferencedAssemblySymbols)
                .Distinct(SymbolEqualityComparer.Default)
                .OfType<IAssemblySymbol>()
                .Where(_roslynSymbolToModelTranslator.IsModeledSymbol);
        }

        public async IAsyncEnumerable<RoslynRelationship> GetReferencingAssembliesAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            var baseAssemblySymbol = baseSymbolMaybe.Value.NativeSymbol.CastTo<IAssemblySymbol>();

            await foreach (var assemblySymbol in GetReferencingAssembliesCoreAsync(baseAssemblySymbol, solution, cancellationToken))
            {
                var relatedSymbol = _roslynSymbolFactory.Create(assemblySymbol, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, relatedSymbol, DirectedRelationshipTypes.ReferencingAssembly);
            }
        }

        private async IAsyncEnumerable<IAssemblySymbol> GetReferencingAssembliesCoreAsync(IAssemblySymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken)
        {
            // Submission projects are left out before compiling. The remaining compilations are
            // requested together, so one failed or cancelled compilation ends the whole
            // enumeration.
            var projects = solution.Projects.Where(i => !i.IsSubmission).ToImmutableArray();
            var projectTasks = projects.Select(project => project.GetCompilationAsync(cancellationToken));
            var compilations = await Task.WhenAll(projectTasks).ConfigureAwait(false);
            var compilationAssemblies = compilations.SelectAsArray(GetAssembliesFromCompilation);

            var references = compilationAssemblies
                .Where(assemblies => !assemblies.Any(assembly => assembly == baseSymbol))
                .Where(assemblies => assemblies.Any(assembly => HasReferenceTo(assembly, baseSymbol)))
                .SelectMany(i => i)
                .Distinct(SymbolEqualityComparer.Default)
                .OfType<IAssemblySymbol>()
                .Where(_roslynSymbolToModelTranslator.IsModeledSymbol);

            foreach (var reference in references)
                yield return reference;
        }

        private bool HasReferenceTo(IAssemblySymbol candidateAssembly, IAssemblySymbol baseSymbol)
        {
            // Results are kept per (candidate, base) pair. When the same pair turns up in several
            // compilations' reference lists, it is evaluated once while it stays in the cache.
            // Keys use the tuple's default equality, not the id-based comparer.
            return _hasReferenceToCache.GetOrAdd((candidateAssembly, baseSymbol), i => HasReferenceToCore(i.Item1, i.Item2));
        }

        private bool HasReferenceToCore(IAssemblySymbol candidateAssembly, IAssemblySymbol baseSymbol)
        {
            return candidateAssembly.HasReferenceTo(baseSymbol, _idBasedSymbolEqualityComparer);
        }

        private static IEnumerable<IAssemblySymbol> GetAssembliesFromCompilation(Compilation compilation)
        {
            // The compilation's own assembly comes first, so a group can be matched against the
            // base assembly as well as against its references.
            yield return compilation.Assembly;
            foreach (var i in compilation.Assembly.GetReferencedAssemblySymbols())
                yield return i;
        }

        /// <summary>
        /// The relationship symbol is optional; null passes through without normalization, while
        /// both endpoints are always normalized.
        /// </summary>
        private RoslynRelationship CreateRoslynRelationship(RoslynSymbol baseSymbol, RoslynSymbol relatedSymbol, DirectedRelationshipType directedRelationshipType, RoslynSymbol relationshipSymbol = null)
        {
            return RoslynRelationship.Create(
                _roslynSymbolFactory.Normalize(baseSymbol),
                _roslynSymbolFactory.Normalize(relatedSymbol),
                directedRelationshipType,
                relationshipSymbol == null ? null : _roslynSymbolFactory.Normalize(relationshipSymbol));
        }

        /// <summary>
        /// Every public finder starts here. If the symbol cannot be found in the given solution,
        /// the finder yields nothing rather than failing.
        /// </summary>
        private async Task<Maybe<RoslynSymbol>> TryFindInSolutionAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken)
        {
            return await baseSymbol.TryFindInSolutionAsync(solution, _roslynSymbolFactory, cancellationToken).ConfigureAwait(false);
        }
    }
}
