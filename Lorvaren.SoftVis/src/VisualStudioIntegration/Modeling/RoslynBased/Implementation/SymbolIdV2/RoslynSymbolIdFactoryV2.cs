/*
 * Turns Roslyn symbols into string ids by building a tree of RoslynSymbolIdPart records and
 * serializing it to compact JSON. Each part links through Container to the part of its containing
 * symbol, so the chain climbs up to the assembly. Create checks the symbol first, then looks it up
 * in a least-recently-used cache. On a miss, the recursive Convert methods build the tree.
 * Deserialize reads a part back using the same serializer settings.
 */
using System;
using System.Linq;
using BitFaster.Caching.Lru;
using Lorvaren.Util.Collections;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV2
{
    /// <summary>
    /// Creates <see cref="RoslynSymbolId"/> instances.
    /// </summary>
    /// <remarks>
    /// Creating the id of a symbol is a relatively slow operation. 
    /// This class caches the created ids to avoid re-calculating them when creating the id of the same symbol more than once.
    /// </remarks>
    public sealed class RoslynSymbolIdFactoryV2 : IRoslynSymbolIdFactory
    {
        /// <summary>
        /// Used when the constructor receives a null capacity.
        /// </summary>
        private const int DefaultCacheCapacity = 1000;

        /// <summary>
        /// Both serializing and Deserialize use these settings, so changing them affects whether
        /// existing ids can be read back. Ignoring nulls leaves unset optional parts out of the
        /// JSON, which keeps ids short.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings
            = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.None
            };

        /// <summary>
        /// No parameter names and no return type are included. Overloads are told apart by the
        /// containing type path, type parameters, parameter types and ref/out/params modifiers.
        /// </summary>
        private static readonly SymbolDisplayFormat MethodSignatureFormat
            = new SymbolDisplayFormat(
                typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
                genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
                memberOptions: SymbolDisplayMemberOptions.IncludeParameters,
                parameterOptions: SymbolDisplayParameterOptions.IncludeParamsRefOut |
                                  SymbolDisplayParameterOptions.IncludeType,
                miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseSpecialTypes |
                                                    SymbolDisplayMiscellaneousOptions.ExpandNullable);

        private readonly IRoslynSymbolToModelTranslator _roslynSymbolToModelTranslator;
        /// <summary>
        /// Keyed by the symbol instance. Once the capacity is exceeded, the least recently used
        /// entries are evicted, so an evicted symbol is simply recomputed on its next request.
        /// </summary>
        private readonly ConcurrentLru<ISymbol, RoslynSymbolId> _cache;

        public RoslynSymbolIdFactoryV2(IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator, int? cacheCapacity = null)
        {
            _roslynSymbolToModelTranslator = roslynSymbolToModelTranslator;
            _cache = new ConcurrentLru<ISymbol, RoslynSymbolId>(cacheCapacity ?? DefaultCacheCapacity);
        }

        /// <summary>
        /// Returns a new <see cref="RoslynSymbolId"/> for the given symbol.
        /// Returns the cached result if it was created earlier.
        /// </summary>
        /// <param name="symbol">A symbol.</param>
        /// <returns>A <see cref="RoslynSymbolId"/> of the given symbol.</returns>
        public RoslynSymbolId Create(ISymbol symbol)
        {
            // The check runs before the cache lookup, so an unmodeled symbol throws on every call
            // and never gets a cache entry.
            if (!_roslynSymbolToModelTranslator.IsModeledSymbol(symbol))
                throw new InvalidOperationException("Cannot create RoslynSymbolId for not modeled symbol: " + symbol.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat));

            // CreateCore runs only on a cache miss.
            return _cache.GetOrAdd(symbol, CreateCore);
        }

        private RoslynSymbolId CreateCore(ISymbol symbol)
        {
            var idParts = ConvertToSymbolIdParts(symbol);
            return new RoslynSymbolId(JsonConvert.SerializeObject(idParts, JsonSerializerSettings));
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public static RoslynSymbolIdPart Deserialize(string s)
        {
            return JsonConvert.DeserializeObject<RoslynSymbolIdPart>(s, JsonSerializerSettings);
        }

        public static string GetMethodSignature(IMethodSymbol method)
        {
            return method.ToDisplayString(MethodSignatureFormat);
        }

        private RoslynSymbolIdPart ConvertToSymbolIdParts(ISymbol? symbol)
        {
            // Order matters here. Assemblies and types are matched before the
            // CanBeReferencedByName test, so they are never collapsed. Any other symbol that
            // cannot be referenced by name, including a namespace, is replaced by the part of its
            // nearest nameable container, or by null when no container exists.
            return symbol switch
            {
                null => null,
                IAssemblySymbol assemblySymbol => ConvertAssemblySymbol(assemblySymbol),
                ITypeSymbol typeSymbol => ConvertTypeSymbol(typeSymbol),
                _ when !symbol.CanBeReferencedByName => symbol.ContainingSymbol == null ? null : ConvertToSymbolIdParts(symbol.ContainingSymbol),
                INamespaceSymbol namespaceSymbol => ConvertNamespaceSymbol(namespaceSymbol),
                IFieldSymbol or IPropertySymbol or IEventSymbol => ConvertNonMethodMemberSymbol(symbol),
                IMethodSymbol methodSymbol => ConvertMethodSymbol(methodSymbol),
                _ => throw new Exception($"Unexpected symbol: {symbol}, type: {symbol.GetType().Name}")
            };
        }

        /// <summary>
        /// The assembly is the root of every container chain, so it has no Container. Its version
        /// is part of the id, so two versions of the same assembly give different ids.
        /// </summary>
        private static RoslynSymbolIdPart ConvertAssemblySymbol(IAssemblySymbol assembly) =>
            new RoslynSymbolIdPart(
                SymbolKind: assembly.Kind.ToString(),
                SymbolName: assembly.Name,
                AssemblyVersion: assembly.Identity.Version.ToString());

        private RoslynSymbolIdPart ConvertNamespaceSymbol(INamespaceSymbol ns) =>
            new RoslynSymbolIdPart(
                SymbolKind: ns.Kind.ToString(),
                SymbolName: ns.Name,
                Container: ConvertToSymbolIdParts(ns.ContainingSymbol));

        /// <summary>
        /// Any type kind not listed here yields null. ConvertTypeArguments drops those nulls.
        /// </summary>
        private RoslynSymbolIdPart? ConvertTypeSymbol(ITypeSymbol type) =>
            type switch
            {
                INamedTypeSymbol namedType => ConvertNamedTypeSymbol(namedType),
                IArrayTypeSymbol arrayType => ConvertArrayTypeSymbol(arrayType),
                ITypeParameterSymbol typeParameter => ConvertTypeParameterSymbol(typeParameter),
                _ => null
            };

        /// <summary>
        /// An array has no name or container and is identified only by its rank and element type.
        /// For example, int[,] gives rank 2 with the element part of Int32.
        /// </summary>
        private RoslynSymbolIdPart ConvertArrayTypeSymbol(IArrayTypeSymbol arrayType) =>
            new RoslynSymbolIdPart(
                SymbolKind: arrayType.Kind.ToString(),
                ArrayRank: arrayType.Rank,
                ArrayElementType: ConvertTypeSymbol(arrayType.ElementType));

        /// <summary>
        /// An open definition such as List&lt;T&gt; records Arity 1 and no TypeArguments. A
        /// constructed List&lt;int&gt; records Arity 1 plus one argument part. A non-generic type
        /// leaves Arity null, so that field is omitted.
        /// </summary>
        private RoslynSymbolIdPart ConvertNamedTypeSymbol(INamedTypeSymbol namedType)
        {
            var isGenericTypeDefinition = namedType.IsGenericTypeDefinition();
            var typeArguments = isGenericTypeDefinition ? null : ConvertTypeArguments(namedType.TypeArguments);

            return new RoslynSymbolIdPart(
                SymbolKind: namedType.Kind.ToString(),
                SymbolName: namedType.Name,
                Arity: namedType.Arity != 0 ? namedType.Arity : null,
                TypeArguments: typeArguments,
                Container: ConvertToSymbolIdParts(namedType.ContainingSymbol));
        }

        /// <summary>
        /// When DeclaringType is null the parameter has no Container, so it is identified only by
        /// its kind and name.
        /// </summary>
        private RoslynSymbolIdPart ConvertTypeParameterSymbol(ITypeParameterSymbol typeParameter) =>
            new RoslynSymbolIdPart(
                SymbolKind: typeParameter.Kind.ToString(),
                SymbolName: typeParameter.Name,
                Container: typeParameter.DeclaringType == null
                    ? null
                    : ConvertToSymbolIdParts(typeParameter.ContainingSymbol));

        /// <summary>
        /// Returns null rather than an empty array, so the field is omitted. Arguments that convert
        /// to null are dropped, so the result can be shorter than the input.
        /// </summary>
        private RoslynSymbolIdPart[]? ConvertTypeArguments(System.Collections.Generic.IReadOnlyCollection<ITypeSymbol> typeArguments)
        {
            if (!typeArguments.Any())
                return null;

            return typeArguments
                .Select(ConvertTypeSymbol)
                .WhereNotNull()
                .ToArray();
        }

        private RoslynSymbolIdPart ConvertNonMethodMemberSymbol(ISymbol symbol) =>
            new RoslynSymbolIdPart(
                SymbolKind: symbol.Kind.ToString(),
                SymbolName: symbol.Name,
                Container: ConvertToSymbolIdParts(symbol.ContainingSymbol));

        /// <summary>
        /// A method is identified by its signature instead of its name, so overloads get distinct
        /// ids. The Container still links it up to the assembly.
        /// </summary>
        private RoslynSymbolIdPart ConvertMethodSymbol(IMethodSymbol method) =>
            new RoslynSymbolIdPart(
                SymbolKind: method.Kind.ToString(),
                MethodSignature: GetMethodSignature(method),
                Container: ConvertToSymbolIdParts(method.ContainingSymbol));

        /// <summary>
        /// Reports how many ids the cache holds and its hit ratio, to help with diagnostics.
        /// </summary>
        public override string ToString() => $"RoslynSymbolIdFactoryV2 {{ ItemCount={_cache.Count}, HitRatio={_cache.Metrics.Value.HitRatio} }}";
    }
}
