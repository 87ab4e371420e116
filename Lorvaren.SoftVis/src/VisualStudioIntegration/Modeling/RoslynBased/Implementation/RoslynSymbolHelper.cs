using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Creates version 1 symbol ids (the ones <see cref="SymbolIdV1.RoslynSymbolIdParserV1"/> reads), for any symbol,
    /// modeled or not.
    /// </summary>
    public static class RoslynSymbolHelper
    {
        private static readonly SymbolDisplayFormat SymbolIdV1Format = new SymbolDisplayFormat(
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
            memberOptions: SymbolDisplayMemberOptions.IncludeContainingType | SymbolDisplayMemberOptions.IncludeParameters,
            parameterOptions: SymbolDisplayParameterOptions.IncludeType | SymbolDisplayParameterOptions.IncludeParamsRefOut,
            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseSpecialTypes);

        /// <summary>
        /// The assembly name in parentheses, then the qualified name with type arguments and parameter types,
        /// e.g. "(Lib)N.C&lt;int&gt;.M(string)".
        /// </summary>
        public static RoslynSymbolId CreateSymbolId(ISymbol symbol)
        {
            if (symbol is IAssemblySymbol assemblySymbol)
                return new RoslynSymbolId($"({assemblySymbol.Name})");

            var assemblyPart = symbol.ContainingAssembly == null ? null : $"({symbol.ContainingAssembly.Name})";
            return new RoslynSymbolId(assemblyPart + symbol.ToDisplayString(SymbolIdV1Format));
        }
    }
}
