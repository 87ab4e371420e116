using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Extension methods for <see cref="ReferenceLocation"/>.
    /// </summary>
    public static class ReferenceLocationExtensions
    {
        /// <summary>
        /// Returns the fields and properties declared around the reference that are associated with the referenced
        /// type (e.g. a property of that type or a collection of it).
        /// </summary>
        public static async Task<IEnumerable<ISymbol>> FindDeclaredSymbolsAsync(this ReferenceLocation referenceLocation,
            INamedTypeSymbol referencedSymbol, IEqualityComparer<ISymbol> symbolEqualityComparer)
        {
            var document = referenceLocation.Document;
            var syntaxRoot = await document.GetSyntaxRootAsync().ConfigureAwait(false);
            var semanticModel = await document.GetSemanticModelAsync().ConfigureAwait(false);
            if (syntaxRoot == null || semanticModel == null)
                return Enumerable.Empty<ISymbol>();

            // The innermost declaration around the reference decides; a field declaration declares each of its variables.
            foreach (var node in syntaxRoot.FindNode(referenceLocation.Location.SourceSpan).AncestorsAndSelf())
            {
                var declaredSymbols = (node is BaseFieldDeclarationSyntax fieldDeclaration
                        ? fieldDeclaration.Declaration.Variables.Select(i => semanticModel.GetDeclaredSymbol(i))
                        : new[] { semanticModel.GetDeclaredSymbol(node) })
                    .Where(i => i != null)
                    .ToList();

                if (declaredSymbols.Any())
                    return declaredSymbols.Where(i => IsAssociatedWith(i, referencedSymbol, symbolEqualityComparer));
            }

            return Enumerable.Empty<ISymbol>();
        }

        private static bool IsAssociatedWith(ISymbol symbol, INamedTypeSymbol typeSymbol, IEqualityComparer<ISymbol> symbolEqualityComparer)
            => (symbol is IFieldSymbol || symbol is IPropertySymbol)
               && symbol.GetAssociationDetails().ModeledRelatedTypeSymbol is INamedTypeSymbol relatedTypeSymbol
               && symbolEqualityComparer.Equals(relatedTypeSymbol.Normalize(), typeSymbol);
    }
}
