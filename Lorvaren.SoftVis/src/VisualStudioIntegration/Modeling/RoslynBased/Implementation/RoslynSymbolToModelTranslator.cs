using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Decides which symbols the model holds: assemblies, namespaces, types and their fields, properties, events and
    /// ordinary methods. Trivial types are the ones the compiler knows of (object, string, int, Nullable, IEnumerable...).
    /// </summary>
    public sealed class RoslynSymbolToModelTranslator : IRoslynSymbolToModelTranslator
    {
        private static readonly ISet<TypeKind> ModeledTypeKinds = new HashSet<TypeKind>
            { TypeKind.Class, TypeKind.Struct, TypeKind.Interface, TypeKind.Enum, TypeKind.Delegate };

        public bool ExcludeTrivialTypes { get; set; }

        public bool IsModeledSymbol(ISymbol symbol)
        {
            switch (symbol)
            {
                case IAssemblySymbol _:
                    return true;
                case INamespaceSymbol namespaceSymbol:
                    return !namespaceSymbol.IsGlobalNamespace;
                case INamedTypeSymbol namedTypeSymbol:
                    return ModeledTypeKinds.Contains(namedTypeSymbol.TypeKind)
                           && namedTypeSymbol.CanBeReferencedByName
                           && !namedTypeSymbol.IsTupleType
                           && !(ExcludeTrivialTypes && IsTrivialType(namedTypeSymbol));
                case IFieldSymbol _:
                case IPropertySymbol _:
                case IEventSymbol _:
                case IMethodSymbol { MethodKind: MethodKind.Ordinary }:
                    return symbol.CanBeReferencedByName && IsModeledSymbol(symbol.ContainingType);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A modeled symbol stands for itself; other symbols stand for the modeled symbols they refer to, e.g. a
        /// local variable for its type, an accessor for its property, a constructor for its type.
        /// </summary>
        public IEnumerable<ISymbol> GetModeledSymbols(ISymbol symbol)
        {
            if (symbol == null)
                return Enumerable.Empty<ISymbol>();

            if (IsModeledSymbol(symbol))
                return new[] { symbol };

            switch (symbol)
            {
                case IMethodSymbol { AssociatedSymbol: { } associatedSymbol }:
                    return GetModeledSymbols(associatedSymbol);
                case IMethodSymbol methodSymbol:
                    return GetModeledSymbols(methodSymbol.ContainingType);
                case ILocalSymbol localSymbol:
                    return GetModeledSymbols(localSymbol.Type);
                case IParameterSymbol parameterSymbol:
                    return GetModeledSymbols(parameterSymbol.Type);
                case IArrayTypeSymbol arrayTypeSymbol:
                    return GetModeledSymbols(arrayTypeSymbol.ElementType);
                case IAliasSymbol aliasSymbol:
                    return GetModeledSymbols(aliasSymbol.Target);
                case INamedTypeSymbol namedTypeSymbol:
                    return namedTypeSymbol.TypeArguments.SelectMany(GetModeledSymbols);
                default:
                    return Enumerable.Empty<ISymbol>();
            }
        }

        private static bool IsTrivialType(INamedTypeSymbol namedTypeSymbol)
            => namedTypeSymbol.OriginalDefinition.SpecialType != SpecialType.None;
    }
}
