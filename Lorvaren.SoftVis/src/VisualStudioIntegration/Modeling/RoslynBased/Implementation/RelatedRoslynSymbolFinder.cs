/*
 * Finds relationships around a Roslyn symbol in a given solution and streams them as
 * RoslynRelationship values. Each public method resolves the caller's symbol in the solution,
 * works out related native symbols in a private helper, mostly keeps only those the model
 * translator accepts, and passes both ends to CreateRoslynRelationship, which normalizes them
 * through the symbol factory. The id-based comparer from the provider drives the de-duplication
 * and the type and assembly checks. A bounded LRU cache held by the instance keeps
 * assembly-reference answers across calls. Several searches come in a reference-based form and a
 * visitor-based form.
 */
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
using Microsoft.CodeAnalysis.FindSymbols;
using MoreLinq;
using static Lorvaren.SoftVis.Modeling.Definition.CommonDirectedRelationshipTypes;
using static Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.DirectedRelationshipTypes;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Finds various types of related symbols (i.e. associated and generic).
    /// </summary>
    public sealed partial class RelatedRoslynSymbolFinder : IRelatedRoslynSymbolFinder
    {
        /// <summary>
        /// Upper bound on cached assembly pairs; past it the LRU drops the least recently used
        /// entries, and a dropped pair is just computed again on its next lookup.
        /// </summary>
        private const int HasReferenceToCacheCapacity = 1000;

        /// <summary>
        /// Wraps native symbols as RoslynSymbol values and also normalizes both ends of each
        /// relationship.
        /// </summary>
        private readonly IRoslynSymbolFactory _roslynSymbolFactory;
        /// <summary>
        /// Decides which symbols count as modeled; most helpers filter their results through
        /// IsModeledSymbol.
        /// </summary>
        private readonly IRoslynSymbolToModelTranslator _roslynSymbolToModelTranslator;
        /// <summary>
        /// Taken once from the provider in the constructor, so all searches of this instance use
        /// the same comparer.
        /// </summary>
        private readonly IdBasedSymbolEqualityComparer _idBasedSymbolEqualityComparer;
        /// <summary>
        /// Supplies the reference locations for the reference-based associating-types search.
        /// </summary>
        private readonly IReferenceLocationFinder _referenceLocationFinder;
        /// <summary>
        /// Maps a (candidate, base) assembly pair to whether the candidate references the base. It
        /// lives as long as the finder, so answers carry over between calls.
        /// </summary>
        private readonly ConcurrentLru<(IAssemblySymbol, IAssemblySymbol), bool> _hasReferenceToCache;

        /// <summary>
        /// Dependencies are stored as given; only the comparer provider is called, once.
        /// </summary>
        public RelatedRoslynSymbolFinder(IRoslynSymbolFactory roslynSymbolFactory,
            IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator,
            IIdBasedSymbolEqualityComparerProvider idBasedSymbolEqualityComparerProvider,
            IReferenceLocationFinder referenceLocationFinder)
        {
            _roslynSymbolFactory = roslynSymbolFactory;
            _roslynSymbolToModelTranslator = roslynSymbolToModelTranslator;
            _idBasedSymbolEqualityComparer = idBasedSymbolEqualityComparerProvider.Get();
            _referenceLocationFinder = referenceLocationFinder;
            _hasReferenceToCache = new ConcurrentLru<(IAssemblySymbol, IAssemblySymbol), bool>(HasReferenceToCacheCapacity);
        }

        /// <summary>
        /// Yields at most one relationship, since a type has at most one base class.
        /// </summary>
        public async IAsyncEnumerable<RoslynRelationship> GetBaseClassAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            // The resolved symbol must be a named type for the cast. BaseType is null for
            // interfaces and System.Object, and ?. then skips Normalize, so the null check below
            // catches it.
            var baseClassSymbol = baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>().BaseType?.Normalize();
            // A missing base class and a base class the translator does not model both end the
            // sequence empty.
            if (baseClassSymbol == null || !_roslynSymbolToModelTranslator.IsModeledSymbol(baseClassSymbol))
                yield break;

            yield return CreateRoslynRelationship(baseSymbolMaybe.Value, _roslynSymbolFactory.Create(baseClassSymbol, solution), BaseType);
        }

        /// <summary>
        /// Returns the same interfaces as GetImplementedInterfacesAsync; only the relationship type
        /// differs, Inheritance here and Implementation there.
        /// </summary>
        public IAsyncEnumerable<RoslynRelationship> GetBaseInterfacesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default)
            => GetRelatedTypesAsync(baseSymbol, solution, i => i.Interfaces, BaseType, cancellationToken);

        public IAsyncEnumerable<RoslynRelationship> GetImplementedInterfacesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default)
            => GetRelatedTypesAsync(baseSymbol, solution, i => i.Interfaces, ImplementedInterface, cancellationToken);

        /// <summary>
        /// With transitive set to false only direct subclasses are found; for C derived from B
        /// derived from A, a search from A gives B but not C.
        /// </summary>
        public IAsyncEnumerable<RoslynRelationship> GetDerivedClassesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default)
            => GetRelatedTypesAsync(baseSymbol, solution,
                i => SymbolFinder.FindDerivedClassesAsync(i, solution, transitive: false, cancellationToken: cancellationToken), Subtype, cancellationToken);

        public IAsyncEnumerable<RoslynRelationship> GetDerivedInterfacesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default)
            => GetRelatedTypesAsync(baseSymbol, solution,
                i => SymbolFinder.FindDerivedInterfacesAsync(i, solution, transitive: false, cancellationToken: cancellationToken), Subtype, cancellationToken);

        /// <summary>
        /// Direct implementations only; types that gain the interface through a base class or a
        /// derived interface are not followed.
        /// </summary>
        public IAsyncEnumerable<RoslynRelationship> GetImplementingTypesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default)
            => GetRelatedTypesAsync(baseSymbol, solution,
                i => SymbolFinder.FindImplementationsAsync(i, solution, transitive: false, cancellationToken: cancellationToken), ImplementerType, cancellationToken);

        /// <summary>
        /// Wraps a synchronous function in a completed task, so the Interfaces-based and the
        /// SymbolFinder-based searches share one pipeline.
        /// </summary>
        private IAsyncEnumerable<RoslynRelationship> GetRelatedTypesAsync(RoslynSymbol baseSymbol, Solution solution,
            Func<INamedTypeSymbol, IEnumerable<INamedTypeSymbol>> relatedTypesFunc, DirectedRelationshipType directedRelationshipType,
            CancellationToken cancellationToken)
            => GetRelatedTypesAsync(baseSymbol, solution, i => Task.FromResult(relatedTypesFunc(i)), directedRelationshipType, cancellationToken);

        /// <summary>
        /// One relationship for each modeled type that the function gives for the resolved base symbol.
        /// </summary>
        private async IAsyncEnumerable<RoslynRelationship> GetRelatedTypesAsync(RoslynSymbol baseSymbol, Solution solution,
            Func<INamedTypeSymbol, Task<IEnumerable<INamedTypeSymbol>>> relatedTypesAsyncFunc, DirectedRelationshipType directedRelationshipType,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // A symbol that does not resolve ends the sequence before the function runs.
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            // The function is awaited once, and its whole result is in hand before the first
            // relationship is yielded.
            var relatedTypeSymbols = await relatedTypesAsyncFunc(baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>()).ConfigureAwait(false);

            // Each related type is normalized before the modeled check, so the check and the
            // created symbol see the same form.
            foreach (var relatedTypeSymbol in relatedTypeSymbols.Select(i => i.Normalize()).Where(_roslynSymbolToModelTranslator.IsModeledSymbol))
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, _roslynSymbolFactory.Create(relatedTypeSymbol, solution), directedRelationshipType);
        }

        /// <summary>
        /// Yields a (related type, member) pair for each non-const field or property whose
        /// association details name a modeled named type. Members whose details give no named type
        /// are skipped.
        /// </summary>
        private IEnumerable<(ITypeSymbol, ISymbol)> GetAssociatedTypesCore(ITypeSymbol baseSymbol)
        {
            foreach (var memberSymbol in baseSymbol.GetMembers().Where(IsAssociationSymbol))
            {
                // Normalize is applied both for the modeled check and for the yielded type, so the
                // two agree.
                if (memberSymbol.GetAssociationDetails().ModeledRelatedTypeSymbol is INamedTypeSymbol relatedTypeSymbol
                    && _roslynSymbolToModelTranslator.IsModeledSymbol(relatedTypeSymbol.Normalize()))
                    yield return (relatedTypeSymbol.Normalize(), memberSymbol);
            }
        }

        /// <summary>
        /// Keeps the modeled fields and properties that are not constants.
        /// </summary>
        private IAsyncEnumerable<ISymbol> FilterReferencingSymbolsAsync(IAsyncEnumerable<ISymbol> referencingSymbols, INamedTypeSymbol baseSymbol)
            => referencingSymbols.Where(IsAssociationSymbol);

        /// <summary>
        /// Shared rule for association members: non-const fields and any properties, but only if
        /// the translator models the member itself. Used by GetAssociatedTypesCore and
        /// FilterReferencingSymbolsAsync.
        /// </summary>
        private bool IsAssociationSymbol(ISymbol symbol)
            => (symbol is IFieldSymbol { IsConst: false } || symbol is IPropertySymbol) && _roslynSymbolToModelTranslator.IsModeledSymbol(symbol);

        /// <summary>
        /// Visitor-based counterpart of GetAssociatingTypesAsync; the visitor's results are
        /// de-duplicated by symbol id before they are wrapped.
        /// </summary>
        public async IAsyncEnumerable<RoslynRelationship> GetAssociatingTypesWithVisitorAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            await foreach (var associatingSymbol in solution
                .ExecuteRelatedSymbolFinderVisitorAsync(baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>(), i => new AssociatingTypesFinderVisitor(i, _roslynSymbolToModelTranslator), cancellationToken)
                .Distinct(_idBasedSymbolEqualityComparer)
                .WithCancellation(cancellationToken)
                .ConfigureAwait(false))
            {
                // The related end is the type that declares the member, and the member itself
                // becomes the relationship symbol.
                var associatingTypeDeclaration = _roslynSymbolFactory.Create(associatingSymbol.ContainingType, solution);
                var associatingTypeUsage = _roslynSymbolFactory.Create(associatingSymbol, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, associatingTypeDeclaration, AssociatingType, associatingTypeUsage);
            }
        }

        /// <summary>
        /// Runs DerivedInterfacesFinderVisitor over the solution, starting from the given
        /// interface; results are de-duplicated by the caller.
        /// </summary>
        private IAsyncEnumerable<ISymbol> GetDerivedInterfacesWithVisitorCoreAsync(INamedTypeSymbol baseSymbol, Solution solution, CancellationToken cancellationToken)
            => solution.ExecuteRelatedSymbolFinderVisitorAsync(baseSymbol, i => new DerivedInterfacesFinderVisitor(i, _roslynSymbolToModelTranslator), cancellationToken);

        /// <summary>
        /// Gives the original definition only when the symbol is a constructed generic type and
        /// that definition is modeled; everything else yields Nothing.
        /// </summary>
        private Maybe<INamedTypeSymbol> TryGetGenericTypeDefinitionCore(INamedTypeSymbol baseSymbol)
            => baseSymbol.IsConstructedGenericType() && _roslynSymbolToModelTranslator.IsModeledSymbol(baseSymbol.OriginalDefinition)
                ? baseSymbol.OriginalDefinition.ToMaybe()
                : Maybe<INamedTypeSymbol>.Nothing;

        /// <summary>
        /// Walks ContainingSymbol outward until it reaches null, innermost first. Unmodeled
        /// containers are skipped without stopping the walk: for a type nested in class C inside
        /// namespace N, C and N come out in that order, and any outer container (global namespace,
        /// module, assembly) follows only if it is modeled.
        /// </summary>
        private IEnumerable<ISymbol> GetContainersCore(ISymbol symbol)
        {
            for (var containerSymbol = symbol.ContainingSymbol; containerSymbol != null; containerSymbol = containerSymbol.ContainingSymbol)
            {
                if (_roslynSymbolToModelTranslator.IsModeledSymbol(containerSymbol))
                    yield return containerSymbol;
            }
        }

        /// <summary>
        /// An assembly is read through its global namespace, so its members are its top-level
        /// namespaces and types.
        /// </summary>
        private IEnumerable<ISymbol> GetMembersCore(ISymbol symbol)
        {
            // Symbols that are neither an assembly nor a namespace or type, such as methods,
            // become null here.
            var containerSymbol = symbol is IAssemblySymbol assemblySymbol ? assemblySymbol.GlobalNamespace : symbol as INamespaceOrTypeSymbol;
            // A null container gives an empty sequence rather than an exception.
            return containerSymbol?.GetMembers().Where(_roslynSymbolToModelTranslator.IsModeledSymbol) ?? Enumerable.Empty<ISymbol>();
        }

        /// <summary>
        /// The related end is the member's type and the member is the relationship symbol, so one
        /// type reached through two members gives two relationships.
        /// </summary>
        public async IAsyncEnumerable<RoslynRelationship> GetAssociatedTypesAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken))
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
                // Both the related type and the member are wrapped against the same solution as
                // the resolved base symbol.
                var relatedSymbol = _roslynSymbolFactory.Create(typeSymbol, solution);
                var relationshipSymbol = _roslynSymbolFactory.Create(symbol, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, relatedSymbol, DirectedRelationshipTypes.AssociatedType, relationshipSymbol);
            }
        }

        /// <summary>
        /// Its Distinct uses default equality, while the descendant check uses the id-based
        /// comparer.
        /// </summary>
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

        /// <summary>
        /// Visitor-based counterpart of GetConstructedGenericTypeSymbolsAsync; it yields ISymbol,
        /// not INamedTypeSymbol.
        /// </summary>
        private IAsyncEnumerable<ISymbol> GetConstructedGenericTypesWithVisitorCoreAsync(INamedTypeSymbol baseSymbol, Solution solution, CancellationToken cancellationToken)
        {
            // Same guard as the reference-based variant: a type that is not a generic definition
            // produces no results.
            if (!baseSymbol.IsGenericTypeDefinition())
                return Enumerable.Empty<ISymbol>().ToAsyncEnumerable();

            return solution
                .ExecuteRelatedSymbolFinderVisitorAsync(baseSymbol, i => new ConstructedTypesFinderVisitor(i, _roslynSymbolToModelTranslator), cancellationToken);
        }

        /// <summary>
        /// Yields one relationship per type argument that survives GenericTypeArgumentsCore, in
        /// declaration order.
        /// </summary>
        public async IAsyncEnumerable<RoslynRelationship> GetGenericTypeArgumentsAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            // The resolved symbol must be a named type for the cast.
            var baseTypeSymbol = baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>();

            // Type arguments are not de-duplicated: Dictionary<string, string> gives two
            // relationships to string if string is modeled.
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

        /// <summary>
        /// Reverse of GetGenericTypeArgumentsAsync: the related ends are types found through the
        /// derived-type search that refer to the base symbol.
        /// </summary>
        public async IAsyncEnumerable<RoslynRelationship> GetUsagesAsTypeArgumentAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            await foreach (var usage in GetUsagesAsTypeArgumentCoreAsync(baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken))
            {
                // A usage that cannot be resolved in the current solution is skipped rather than
                // ending the enumeration.
                var maybeRelatedSymbol = await usage.TryFindInSolutionAsync(solution, _roslynSymbolFactory, cancellationToken).ConfigureAwait(false);
                if (!maybeRelatedSymbol.HasValue)
                    continue;

                // The base symbol stays the source, with the same GenericTypeArgument type as
                // GetGenericTypeArgumentsAsync.
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, maybeRelatedSymbol.Value, DirectedRelationshipTypes.GenericTypeArgument);
            }
        }

        /// <summary>
        /// Builds two filters on derived types: the first tests IsInterfaceOf against the base
        /// symbol, the second IsImplementerOf, both with the id-based comparer.
        /// </summary>
        private async IAsyncEnumerable<INamedTypeSymbol> GetUsagesAsTypeArgumentCoreAsync(INamedTypeSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = new CancellationToken())
        {
            bool IsImplementingRequestedInterface(INamedTypeSymbol i) => i.IsInterfaceOf(baseSymbol, _idBasedSymbolEqualityComparer);
            bool IsExtendingRequestedType(INamedTypeSymbol i) => i.IsImplementerOf(baseSymbol, _idBasedSymbolEqualityComparer);

            // The pipeline is built once here, and each filter then runs its own solution-wide
            // search.
            var findAndProjectSymbolAsync = findAndProjectSymbolAsyncFunc(baseSymbol, solution, cancellationToken);

            // Interfaces get two passes. Distinct applies within a single pass only, so a type
            // matched by both passes is yielded once per pass.
            if (baseSymbol.TypeKind == TypeKind.Interface)
            {
                await foreach (var i in findAndProjectSymbolAsync(IsImplementingRequestedInterface))
                    yield return i;
            }

            // This pass runs for every kind of base type, and for an interface it follows the
            // first pass.
            await foreach (var i in findAndProjectSymbolAsync(IsExtendingRequestedType))
                yield return i;
        }

        /// <summary>
        /// Returns a function from a derived-type filter to referenced symbols. For each matching
        /// derived type, it keeps the referenced symbols whose tuple is flagged as in the base
        /// type's namespace and whose base symbol equals the requested one by id.
        /// </summary>
        private Func<Func<INamedTypeSymbol, bool>, IAsyncEnumerable<INamedTypeSymbol>> findAndProjectSymbolAsyncFunc(INamedTypeSymbol baseSymbol, Solution solution, CancellationToken cancellationToken)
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

        /// <summary>
        /// Visitor-based counterpart of GetUsagesAsTypeArgumentAsync; symbols from the visitor are
        /// not de-duplicated here.
        /// </summary>
        public async IAsyncEnumerable<RoslynRelationship> GetUsagesAsTypeArgumentWithVisitorAsync(RoslynSymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseSymbolMaybe = await TryFindInSolutionAsync(baseSymbol, solution, cancellationToken).ConfigureAwait(false);
            if (!baseSymbolMaybe.HasValue)
                yield break;

            // Visitor-based variant of the usage search. Each symbol from the visitor is wrapped
            // directly, without a second solution lookup.
            await foreach (var symbol in GetUsagesAsTypeArgumentWithVisitorCoreAsync(baseSymbolMaybe.Value.NativeSymbol.CastTo<INamedTypeSymbol>(), solution, cancellationToken))
            {
                // A symbol that the visitor yields twice gives two relationships.
                var relatedSymbol = _roslynSymbolFactory.Create(symbol, solution);
                yield return CreateRoslynRelationship(baseSymbolMaybe.Value, relatedSymbol, DirectedRelationshipTypes.GenericTypeArgument);
            }
        }

        /// <summary>
        /// Runs UsagesAsTypeArgumentFinderVisitor over the solution, starting from the base symbol.
        /// </summary>
        private IAsyncEnumerable<ISymbol> GetUsagesAsTypeArgumentWithVisitorCoreAsync(INamedTypeSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default(CancellationToken))
        {
            return solution
                .ExecuteRelatedSymbolFinderVisitorAsync(baseSymbol, i => new UsagesAsTypeArgumentFinderVisitor(i, _roslynSymbolToModelTranslator), cancellationToken);
        }

        /// <summary>
        /// Collects the referenced assemblies of each module of the base assembly.
        /// </summary>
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

        private async IAsyncEnumerable<IAssemblySymbol> GetReferencingAssembliesCoreAsync(IAssemblySymbol baseSymbol, Solution solution, [EnumeratorCancellationAttribute] CancellationToken cancellationToken)
        {
            // Submission projects are left out before compiling. The remaining compilations are
            // requested together, so one failed or cancelled compilation ends the whole
            // enumeration.
            var projects = solution.Projects.Where(i => !i.IsSubmission).ToImmutableArray();
            // Task.WhenAll enumerates this sequence at once, so all project compilations are
            // requested concurrently.
            var projectTasks = projects.Select(project => project.GetCompilationAsync(cancellationToken));
            var compilations = await Task.WhenAll(projectTasks).ConfigureAwait(false);
            // Each compilation becomes one group: its own assembly followed by the assemblies it
            // references.
            var compilationAssemblies = compilations.SelectAsArray(GetAssembliesFromCompilation);

            // Groups whose own assembly is the base are skipped; every assembly in the other
            // groups is tested with the cached reference check. For projects A, whose assembly is
            // the base, and P, only P's group is tested, and only modeled, distinct assemblies are
            // kept.
            var references = compilationAssemblies
                .Where(assemblies => assemblies.First() != baseSymbol)
                .SelectMany(assemblies => assemblies.Where(assembly => HasReferenceTo(assembly, baseSymbol)))
                .Distinct(SymbolEqualityComparer.Default)
                .OfType<IAssemblySymbol>()
                .Where(_roslynSymbolToModelTranslator.IsModeledSymbol);

            // Nothing is yielded until every compilation has finished and the query runs.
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

        /// <summary>
        /// Delegates to the extension with the id-based comparer, so two symbols for the same
        /// assembly from different compilations can still match.
        /// </summary>
        private bool HasReferenceToCore(IAssemblySymbol candidateAssembly, IAssemblySymbol baseSymbol)
        {
            return candidateAssembly.HasReferenceTo(baseSymbol, _idBasedSymbolEqualityComparer);
        }

        private static IEnumerable<IAssemblySymbol> GetAssembliesFromCompilation(Compilation compilation)
        {
            // The compilation's own assembly comes first, so a group can be matched against the
            // base assembly as well as against its references.
            yield return compilation.Assembly;
            // Referenced assemblies follow the own assembly, in the order the call returns them.
            foreach (var i in compilation.Assembly.GetReferencedAssemblySymbols())
                yield return i;
        }

        /// <summary>
        /// The relationship symbol is optional; null passes through without normalization, while
        /// both endpoints are always normalized.
        /// </summary>
        private RoslynRelationship CreateRoslynRelationship(RoslynSymbol baseSymbol, RoslynSymbol relatedSymbol, DirectedRelationshipType directedRelationshipType, RoslynSymbol relationshipSymbol = null)
        {
            // Normalizing here lets callers pass unnormalized symbols.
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
            // The factory is passed along so the found symbol is wrapped the same way as the
            // finders' other results.
            return await baseSymbol.TryFindInSolutionAsync(solution, _roslynSymbolFactory, cancellationToken).ConfigureAwait(false);
        }
    }
}
