using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Modeling;
using Lorvaren.Util;
using Lorvaren.Util.Collections;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Extension methods for Roslyn's symbols.
    /// </summary>
    public static class SymbolExtensions
    {
        private static readonly SymbolDisplayFormat NameFormat = new SymbolDisplayFormat(
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameOnly,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
            memberOptions: SymbolDisplayMemberOptions.IncludeParameters,
            parameterOptions: SymbolDisplayParameterOptions.IncludeType,
            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseSpecialTypes);

        private static readonly SymbolDisplayFormat FullNameFormat = new SymbolDisplayFormat(
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
            memberOptions: SymbolDisplayMemberOptions.IncludeContainingType | SymbolDisplayMemberOptions.IncludeParameters,
            parameterOptions: SymbolDisplayParameterOptions.IncludeType,
            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseSpecialTypes);

        public static string GetName(this ISymbol symbol)
            => symbol is IAssemblySymbol assemblySymbol ? assemblySymbol.Name : symbol.ToDisplayString(NameFormat);

        public static string GetFullName(this ISymbol symbol)
            => symbol is IAssemblySymbol assemblySymbol ? assemblySymbol.Identity.GetDisplayName() : symbol.ToDisplayString(FullNameFormat);

        /// <summary>
        /// The node kinds that the model's relationship constraints are given in.
        /// </summary>
        public static string GetStereotype(this ISymbol symbol)
        {
            switch (symbol)
            {
                case IAssemblySymbol _:
                    return "Assembly";
                case INamespaceSymbol _:
                    return "Namespace";
                case INamedTypeSymbol namedTypeSymbol:
                    return namedTypeSymbol.TypeKind.ToString();
                case IFieldSymbol fieldSymbol:
                    return fieldSymbol.IsConst ? "Constant" : "Field";
                case IPropertySymbol _:
                    return "Property";
                case IMethodSymbol _:
                    return "Method";
                case IEventSymbol _:
                    return "Event";
                default:
                    throw new ArgumentException($"Unexpected symbol kind: {symbol.Kind}");
            }
        }

        public static bool IsNonTypeMember(this ISymbol symbol)
            => symbol is IFieldSymbol || symbol is IPropertySymbol || symbol is IEventSymbol || symbol is IMethodSymbol;

        /// <summary>
        /// Tells what a field or property associates its containing type with: its type, or the element type of an
        /// optional, a collection or a dictionary.
        /// </summary>
        public static AssociationDetails GetAssociationDetails(this ISymbol relationshipSymbol)
        {
            var typeSymbol = relationshipSymbol switch
            {
                IFieldSymbol fieldSymbol => fieldSymbol.Type,
                IPropertySymbol propertySymbol => propertySymbol.Type,
                _ => throw new ArgumentException($"{relationshipSymbol} is neither a field nor a property.")
            };

            if (typeSymbol is IArrayTypeSymbol arrayTypeSymbol)
                return AssociationDetails.CreateCollection(relationshipSymbol, arrayTypeSymbol.ElementType);

            if (typeSymbol is INamedTypeSymbol namedTypeSymbol && typeSymbol.SpecialType != SpecialType.System_String)
            {
                if (namedTypeSymbol.OriginalDefinition.SpecialType == SpecialType.System_Nullable_T)
                    return AssociationDetails.CreateOptional(relationshipSymbol, namedTypeSymbol.TypeArguments[0]);

                var dictionaryInterface = FindGenericInterface(namedTypeSymbol, "IDictionary", "IReadOnlyDictionary");
                if (dictionaryInterface != null)
                    return AssociationDetails.CreateDictionary(relationshipSymbol, dictionaryInterface.TypeArguments[1], dictionaryInterface.TypeArguments[0]);

                var enumerableInterface = FindGenericInterface(namedTypeSymbol, "IEnumerable");
                if (enumerableInterface != null)
                    return AssociationDetails.CreateCollection(relationshipSymbol, enumerableInterface.TypeArguments[0]);
            }

            return AssociationDetails.CreateNormal(relationshipSymbol, typeSymbol);
        }

        private static INamedTypeSymbol FindGenericInterface(INamedTypeSymbol typeSymbol, params string[] interfaceNames)
            => new[] { typeSymbol }.Concat(typeSymbol.AllInterfaces)
                .FirstOrDefault(i => i.TypeKind == TypeKind.Interface && i.IsGenericType && i.Name.In(interfaceNames)
                                     && i.ContainingNamespace.ToDisplayString().StartsWith("System.Collections.Generic"));

        public static bool IsGenericTypeDefinition(this INamedTypeSymbol namedTypeSymbol)
            => namedTypeSymbol.IsGenericType && namedTypeSymbol.IsDefinition;

        public static bool IsConstructedGenericType(this INamedTypeSymbol namedTypeSymbol)
            => namedTypeSymbol.IsGenericType && !namedTypeSymbol.IsDefinition;

        /// <summary>
        /// A constructed type whose type arguments are all type parameters (e.g. the base type B&lt;T&gt; of D&lt;T&gt;)
        /// stands for its generic type definition, so it is not normalized.
        /// </summary>
        public static bool IsNormalized(this INamedTypeSymbol namedTypeSymbol)
            => !namedTypeSymbol.IsConstructedGenericType() || !namedTypeSymbol.TypeArguments.All(i => i.TypeKind == TypeKind.TypeParameter);

        public static INamedTypeSymbol Normalize(this INamedTypeSymbol namedTypeSymbol)
            => namedTypeSymbol.IsNormalized() ? namedTypeSymbol : namedTypeSymbol.OriginalDefinition;

        /// <summary>
        /// True if the type's base types or interfaces include (a construction of) the given type.
        /// </summary>
        public static bool IsDescendantTypeOf(this INamedTypeSymbol namedTypeSymbol, INamedTypeSymbol ancestorTypeSymbol,
            IEqualityComparer<ISymbol> symbolEqualityComparer)
            => namedTypeSymbol.IsImplementerOf(ancestorTypeSymbol, symbolEqualityComparer)
               || namedTypeSymbol.IsInterfaceOf(ancestorTypeSymbol, symbolEqualityComparer);

        /// <summary>
        /// True if the type implements (a construction of) the given interface.
        /// </summary>
        public static bool IsInterfaceOf(this INamedTypeSymbol namedTypeSymbol, INamedTypeSymbol interfaceSymbol,
            IEqualityComparer<ISymbol> symbolEqualityComparer)
            => namedTypeSymbol.AllInterfaces.Any(i => symbolEqualityComparer.Equals(i.OriginalDefinition, interfaceSymbol.OriginalDefinition));

        /// <summary>
        /// True if the type derives from (a construction of) the given type.
        /// </summary>
        public static bool IsImplementerOf(this INamedTypeSymbol namedTypeSymbol, INamedTypeSymbol baseTypeSymbol,
            IEqualityComparer<ISymbol> symbolEqualityComparer)
            => GetBaseTypes(namedTypeSymbol).Any(i => symbolEqualityComparer.Equals(i.OriginalDefinition, baseTypeSymbol.OriginalDefinition));

        /// <summary>
        /// The named types that the type's regular (non-static, declared) properties refer to, each with the base type
        /// (a construction of a generic base, if any) whose type arguments it is taken from, and whether it sits in the
        /// namespace of that base.
        /// </summary>
        public static IEnumerable<(bool isInBaseTypeNamespace, INamedTypeSymbol baseSymbolOfDerivedClass, INamedTypeSymbol referencedSymbol)>
            GetReferencedTypeSymbolsFromRegularProperties(this INamedTypeSymbol namedTypeSymbol)
        {
            return GetBaseTypes(namedTypeSymbol).Concat(namedTypeSymbol.AllInterfaces)
                .Where(i => i.IsConstructedGenericType())
                .SelectMany(baseType => baseType.TypeArguments.OfType<INamedTypeSymbol>()
                    .Where(typeArgument => namedTypeSymbol.GetMembers().OfType<IPropertySymbol>()
                        .Any(p => !p.IsStatic && !p.IsImplicitlyDeclared && SymbolEqualityComparer.Default.Equals(p.Type, typeArgument)))
                    .Select(typeArgument => (
                        SymbolEqualityComparer.Default.Equals(typeArgument.ContainingNamespace, baseType.ContainingNamespace),
                        baseType.OriginalDefinition,
                        typeArgument.Normalize())));
        }

        /// <summary>
        /// Finds the counterpart of the type in the solution that the factory wraps it in.
        /// </summary>
        public static async Task<Maybe<RoslynSymbol>> TryFindInSolutionAsync(this INamedTypeSymbol namedTypeSymbol,
            Solution solution, IRoslynSymbolFactory roslynSymbolFactory, CancellationToken cancellationToken = default)
            => await roslynSymbolFactory.Create(namedTypeSymbol, solution)
                .TryFindInSolutionAsync(solution, roslynSymbolFactory, cancellationToken).ConfigureAwait(false);

        private static IEnumerable<INamedTypeSymbol> GetBaseTypes(INamedTypeSymbol namedTypeSymbol)
        {
            for (var baseType = namedTypeSymbol.BaseType; baseType != null; baseType = baseType.BaseType)
                yield return baseType;
        }
    }
}
