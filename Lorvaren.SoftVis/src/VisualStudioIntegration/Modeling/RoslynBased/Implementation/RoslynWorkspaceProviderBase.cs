using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;
using MoreLinq;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// What every host's workspace provider does the same way: finds symbols by their place in the
    /// source and in the solution tree. The host gives the workspace, the caret and the editor.
    /// </summary>
    public abstract class RoslynWorkspaceProviderBase : IRoslynWorkspaceProvider
    {
        /// <summary>
        /// Set by the host from the composition root, which creates the symbol layer.
        /// </summary>
        public IRoslynSymbolFactory RoslynSymbolFactory { get; set; }

        public abstract Task<Workspace> GetWorkspaceAsync();
        public abstract Task<Maybe<RoslynSymbol>> TryGetCurrentRoslynSymbolAsync();
        public abstract Task ShowSourceAsync(RoslynSymbol roslynSymbol);

        public bool HasSource(RoslynSymbol roslynSymbol) => roslynSymbol.NativeSymbol.Locations.Any(i => i.IsInSource);

        /// <summary>
        /// The symbol named at the given place (line and column counted from 1), or if none is named
        /// there, the declaration that encloses it. Nothing for a file that the solution does not hold.
        /// </summary>
        protected async Task<Maybe<RoslynSymbol>> TryGetRoslynSymbolAtAsync(string filePath, int line, int column)
        {
            var solution = (await GetWorkspaceAsync().ConfigureAwait(false)).CurrentSolution;
            var document = solution.GetDocumentIdsWithFilePath(filePath).Select(solution.GetDocument).FirstOrDefault();
            if (document == null)
                return Maybe<RoslynSymbol>.Nothing;

            var text = await document.GetTextAsync().ConfigureAwait(false);
            var position = text.Lines.GetPosition(new LinePosition(line - 1, column - 1));
            var semanticModel = await document.GetSemanticModelAsync().ConfigureAwait(false);
            var symbol = await SymbolFinder.FindSymbolAtPositionAsync(document, position).ConfigureAwait(false)
                         ?? semanticModel.GetEnclosingSymbol(position);

            // The symbol at the caret need not be one the model holds (e.g. a local variable), so it gets a version 1 id,
            // which any symbol has; the commands take the modeled symbols it stands for.
            var project = document.Project;
            return symbol == null
                ? Maybe<RoslynSymbol>.Nothing
                : new RoslynSymbol(RoslynSymbolHelper.CreateSymbolId(symbol), symbol, solution, project.Name, project.Name).ToMaybe();
        }

        /// <summary>
        /// A project stands for all of its documents.
        /// </summary>
        public async IAsyncEnumerable<RoslynSymbol> GetSymbolsBySolutionItemsAsync(SolutionItems solutionItems,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var solution = (await GetWorkspaceAsync().ConfigureAwait(false)).CurrentSolution;
            var projectFilePaths = GetFilePaths(solutionItems, SolutionItemType.Project);
            var documentFilePaths = GetFilePaths(solutionItems, SolutionItemType.Document);

            var documents = solution.Projects
                .Where(i => i.FilePath != null && projectFilePaths.Contains(i.FilePath))
                .SelectMany(i => i.Documents)
                .Concat(await GetDocumentsByFilePathsAsync(documentFilePaths).ConfigureAwait(false))
                .DistinctBy(i => i.Id);

            await foreach (var roslynSymbol in GetDeclaredNamespaceAndTypeSymbolsFromDocumentsAsync(documents, cancellationToken)
                .WithCancellation(cancellationToken).ConfigureAwait(false))
                yield return roslynSymbol;
        }

        private static ISet<string> GetFilePaths(SolutionItems solutionItems, SolutionItemType solutionItemType)
            => new HashSet<string>(solutionItems.Items.Where(i => i.Type == solutionItemType).Select(i => i.FilePath), StringComparer.OrdinalIgnoreCase);

        public async Task<IReadOnlyCollection<Document>> GetDocumentsByFilePathsAsync(ISet<string> filePaths)
        {
            var solution = (await GetWorkspaceAsync().ConfigureAwait(false)).CurrentSolution;
            return solution.Projects
                .SelectMany(i => i.Documents)
                .Where(i => i.FilePath != null && filePaths.Contains(i.FilePath))
                .ToList();
        }

        /// <summary>
        /// In the order of the declarations: a namespace before the types in it.
        /// </summary>
        public async IAsyncEnumerable<RoslynSymbol> GetDeclaredNamespaceAndTypeSymbolsFromDocumentAsync(Document document,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var syntaxRoot = await document.GetSyntaxRootAsync(cancellationToken).ConfigureAwait(false);
            var semanticModel = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);

            var declarations = syntaxRoot.DescendantNodes(i => i is CompilationUnitSyntax || i is BaseNamespaceDeclarationSyntax || i is TypeDeclarationSyntax)
                .Where(i => i is BaseNamespaceDeclarationSyntax || i is BaseTypeDeclarationSyntax || i is DelegateDeclarationSyntax);

            foreach (var declaration in declarations)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var symbol = semanticModel.GetDeclaredSymbol(declaration, cancellationToken);
                if (symbol != null)
                    yield return RoslynSymbolFactory.Create(symbol, document.Project.Solution);
            }
        }

        public async IAsyncEnumerable<RoslynSymbol> GetDeclaredNamespaceAndTypeSymbolsFromDocumentsAsync(IEnumerable<Document> documents,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            foreach (var document in documents)
            {
                await foreach (var roslynSymbol in GetDeclaredNamespaceAndTypeSymbolsFromDocumentAsync(document, cancellationToken)
                    .WithCancellation(cancellationToken).ConfigureAwait(false))
                    yield return roslynSymbol;
            }
        }
    }
}
