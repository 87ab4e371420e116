/*
 * Turns a directed relationship type into one or more finder delegates on the related-symbol
 * finder, runs them for a symbol and merges their async streams into one. The merged stream is
 * cached under the symbol id, the solution and the relationship type, so repeated requests reuse
 * it until ClearCache. GetSupportedRelationshipTypes says which types a symbol kind offers; asking
 * for a type with no finder makes GetFinders throw ArgumentException when the cache runs the
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lorvaren.Util;
using Lorvaren.Util.Caching;
using Lorvaren.Util.Collections;
using Microsoft.CodeAnalysis;
using static Lorvaren.SoftVis.Modeling.Definition.CommonDirectedRelationshipTypes;
using static Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.DirectedRelationshipTypes;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Finds the relationships of a symbol for a relationship type with the related symbol finder, and caches them per
    /// symbol, solution and relationship type. Base types include the implemented interfaces, subtypes the implementers.
    /// </summary>
    public sealed class RoslynRelationshipFinder : IRoslynRelationshipFinder
    {
        /// <summary>
        /// Matches the signatures of the related-symbol finder's methods so they convert to this
        /// delegate as method groups.
        /// </summary>
        private delegate IAsyncEnumerable<RoslynRelationship> Finder(RoslynSymbol roslynSymbol, Solution solution, CancellationToken cancellationToken);

        private readonly IRelatedRoslynSymbolFinder _relatedRoslynSymbolFinder;
        /// <summary>
        /// Types served by exactly one finder whatever the symbol; BaseType and Subtype are absent
        /// because their finders depend on whether the symbol is an interface.
        /// </summary>
        private readonly IDictionary<DirectedRelationshipType, Finder> _singleFinders;
        private readonly ConcurrentAsyncEnumerableCache<RoslynRelationship> _cache;

        public RoslynRelationshipFinder(IRelatedRoslynSymbolFinder relatedRoslynSymbolFinder, int? maxCachedItemCount = null)
        {
            _relatedRoslynSymbolFinder = relatedRoslynSymbolFinder;
            _singleFinders = new Dictionary<DirectedRelationshipType, Finder>
            {
                { Contained, relatedRoslynSymbolFinder.GetMembersAsync },
                { Container, relatedRoslynSymbolFinder.GetContainersAsync },
                { AssociatedType, relatedRoslynSymbolFinder.GetAssociatedTypesAsync },
                { AssociatingType, relatedRoslynSymbolFinder.GetAssociatingTypesAsync },
                { ConstructedGenericType, relatedRoslynSymbolFinder.GetConstructedGenericTypesAsync },
                { GenericTypeDefinition, relatedRoslynSymbolFinder.GetGenericTypeDefinitionAsync },
                { GenericTypeArgument, relatedRoslynSymbolFinder.GetGenericTypeArgumentsAsync },
                { ReferencedAssembly, relatedRoslynSymbolFinder.GetReferencedAssembliesAsync },
                { ReferencingAssembly, relatedRoslynSymbolFinder.GetReferencingAssembliesAsync },
            };
            _cache = new ConcurrentAsyncEnumerableCache<RoslynRelationship>(maxCachedItemCount);
        }

        /// <summary>
        /// Drops every cached stream, so the next request for any key runs the finders again.
        /// </summary>
        public void ClearCache() => _cache.Clear();

        public IEnumerable<DirectedRelationshipType> GetSupportedRelationshipTypes(RoslynSymbol roslynSymbol)
        {
            // Anything that is not an assembly, namespace or named type, e.g. a field or method,
            // offers only its container.
            switch (roslynSymbol.NativeSymbol)
            {
                case IAssemblySymbol _:
                    return new[] { ReferencedAssembly, ReferencingAssembly, Contained };
                case INamespaceSymbol _:
                    return new[] { Container, Contained };
                case INamedTypeSymbol namedTypeSymbol:
                    return GetSupportedTypeRelationshipTypes(namedTypeSymbol);
                default:
                    return new[] { Container };
            }
        }

        /// <summary>
        /// Types are yielded in a fixed order. A generic class definition gives Container,
        /// AssociatingType, Contained, BaseType, AssociatedType, Subtype, ConstructedGenericType;
        /// an enum gives Container, AssociatingType, Contained; a delegate never gets Contained.
        /// </summary>
        private static IEnumerable<DirectedRelationshipType> GetSupportedTypeRelationshipTypes(INamedTypeSymbol namedTypeSymbol)
        {
            yield return Container;
            yield return AssociatingType;

            if (namedTypeSymbol.TypeKind != TypeKind.Delegate)
                yield return Contained;

            if (namedTypeSymbol.TypeKind.In(TypeKind.Class, TypeKind.Interface, TypeKind.Struct))
            {
                yield return BaseType;
                yield return AssociatedType;
            }

            if (namedTypeSymbol.TypeKind.In(TypeKind.Class, TypeKind.Interface))
                yield return Subtype;

            if (namedTypeSymbol.IsGenericTypeDefinition())
                yield return ConstructedGenericType;

            if (namedTypeSymbol.IsConstructedGenericType())
            {
                yield return GenericTypeDefinition;
                yield return GenericTypeArgument;
            }
        }

        /// <summary>
        /// The cache key uses the symbol id rather than the symbol object, so two RoslynSymbol
        /// instances with the same id share one cached stream; the finders run only when the cache
        /// invokes the factory.
        /// </summary>
        public IAsyncEnumerable<RoslynRelationship> GetRelationshipsAsync(RoslynSymbol roslynSymbol, Solution solution,
            DirectedRelationshipType directedRelationshipType, CancellationToken cancellationToken = default)
            => _cache.GetOrAddAsync((roslynSymbol.Id, solution, directedRelationshipType),
                () => GetFinders(roslynSymbol, directedRelationshipType)
                    .Select(i => i(roslynSymbol, solution, cancellationToken))
                    .Merge(cancellationToken),
                cancellationToken);

        private IEnumerable<Finder> GetFinders(RoslynSymbol roslynSymbol, DirectedRelationshipType directedRelationshipType)
        {
            // Non-type symbols count as not interfaces. For an interface, BaseType finds base
            // interfaces and Subtype finds derived interfaces plus implementing types; for any
            // other type, BaseType finds the base class plus implemented interfaces and Subtype
            // the derived classes.
            var isInterface = roslynSymbol.NativeSymbol is ITypeSymbol { TypeKind: TypeKind.Interface };
            var finder = _relatedRoslynSymbolFinder;

            if (directedRelationshipType == BaseType)
                return isInterface
                    ? new Finder[] { finder.GetBaseInterfacesAsync }
                    : new Finder[] { finder.GetBaseClassAsync, finder.GetImplementedInterfacesAsync };

            if (directedRelationshipType == Subtype)
                return isInterface
                    ? new Finder[] { finder.GetDerivedInterfacesAsync, finder.GetImplementingTypesAsync }
                    : new Finder[] { finder.GetDerivedClassesAsync };

            return _singleFinders.TryGetValue(directedRelationshipType, out var singleFinder)
                ? new[] { singleFinder }
                : throw new ArgumentException($"Unsupported relationship type: {directedRelationshipType}");
        }
    }
}
