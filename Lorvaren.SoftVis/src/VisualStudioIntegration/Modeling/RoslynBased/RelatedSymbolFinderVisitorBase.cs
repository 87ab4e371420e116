using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Walks the namespaces and types of the assemblies it is accepted by and collects the modeled symbols that
    /// are related to the base symbol.
    /// </summary>
    public abstract class RelatedSymbolFinderVisitorBase : SymbolVisitor
    {
        private readonly HashSet<ISymbol> _relatedSymbols = new HashSet<ISymbol>(SymbolEqualityComparer.Default);

        protected INamedTypeSymbol BaseSymbol { get; }
        protected IRoslynSymbolToModelTranslator RoslynSymbolToModelTranslator { get; }

        protected RelatedSymbolFinderVisitorBase(INamedTypeSymbol baseSymbol, IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator)
        {
            BaseSymbol = baseSymbol;
            RoslynSymbolToModelTranslator = roslynSymbolToModelTranslator;
        }

        public IEnumerable<ISymbol> RelatedSymbols => _relatedSymbols;

        public override void VisitAssembly(IAssemblySymbol symbol) => symbol.GlobalNamespace.Accept(this);

        public override void VisitNamespace(INamespaceSymbol symbol)
        {
            foreach (var member in symbol.GetMembers())
                member.Accept(this);
        }

        public override void VisitNamedType(INamedTypeSymbol symbol)
        {
            foreach (var relatedSymbol in GetRelatedSymbols(symbol).Where(RoslynSymbolToModelTranslator.IsModeledSymbol))
                _relatedSymbols.Add(relatedSymbol);

            foreach (var nestedType in symbol.GetTypeMembers())
                nestedType.Accept(this);
        }

        /// <summary>
        /// The symbols of the visited type that are related to the base symbol.
        /// </summary>
        protected abstract IEnumerable<ISymbol> GetRelatedSymbols(INamedTypeSymbol visitedSymbol);

        protected bool IsBaseSymbol(ITypeSymbol typeSymbol)
            => SymbolEqualityComparer.Default.Equals(typeSymbol?.OriginalDefinition, BaseSymbol.OriginalDefinition);

        /// <summary>
        /// The types that the visited type's declaration uses: base types, interfaces and the types of its members,
        /// each with its type arguments and element types.
        /// </summary>
        protected static IEnumerable<ITypeSymbol> GetUsedTypes(INamedTypeSymbol visitedSymbol)
        {
            var memberTypes = visitedSymbol.GetMembers().SelectMany(i => i switch
            {
                IFieldSymbol fieldSymbol => new[] { fieldSymbol.Type },
                IPropertySymbol propertySymbol => new[] { propertySymbol.Type },
                IEventSymbol eventSymbol => new[] { eventSymbol.Type },
                IMethodSymbol methodSymbol => methodSymbol.Parameters.Select(p => p.Type).Append(methodSymbol.ReturnType),
                _ => Enumerable.Empty<ITypeSymbol>()
            });

            return new ITypeSymbol[] { visitedSymbol.BaseType }.Concat(visitedSymbol.Interfaces).Concat(memberTypes)
                .Where(i => i != null)
                .SelectMany(ExpandType);
        }

        private static IEnumerable<ITypeSymbol> ExpandType(ITypeSymbol typeSymbol)
        {
            yield return typeSymbol;

            var innerTypes = typeSymbol switch
            {
                IArrayTypeSymbol arrayTypeSymbol => new[] { arrayTypeSymbol.ElementType },
                INamedTypeSymbol namedTypeSymbol => namedTypeSymbol.TypeArguments.AsEnumerable(),
                _ => Enumerable.Empty<ITypeSymbol>()
            };

            foreach (var innerType in innerTypes.SelectMany(ExpandType))
                yield return innerType;
        }
    }
}
