// Stands in for Visual Studio's Roslyn workspace: the C# files of a folder are loaded into an AdhocWorkspace as one
// project, and the symbol at the caret is the one at a typed file:line:column.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;

namespace Lorvaren.SoftVis.VisualStudioHost
{
    internal sealed class ConsoleRoslynWorkspaceProvider : IRoslynWorkspaceProvider
    {
        private readonly AdhocWorkspace _workspace = new AdhocWorkspace();

        /// <summary>
        /// Set by the host from the composition root, which creates the symbol layer.
        /// </summary>
        public IRoslynSymbolFactory RoslynSymbolFactory { get; set; }

        public ConsoleRoslynWorkspaceProvider(string folder)
        {
            var project = _workspace.AddProject(Path.GetFileName(Path.GetFullPath(folder)), LanguageNames.CSharp)
                .AddMetadataReferences(new[] { typeof(object), typeof(Enumerable) }
                    .Select(i => MetadataReference.CreateFromFile(i.Assembly.Location)));

            foreach (var filePath in Directory.GetFiles(folder, "*.cs", SearchOption.AllDirectories))
            {
                var fullPath = Path.GetFullPath(filePath);
                project = project.AddDocument(Path.GetFileName(fullPath), SourceText.From(File.ReadAllText(fullPath)), filePath: fullPath).Project;
            }

            _workspace.TryApplyChanges(project.Solution);
        }

        public Task<Workspace> GetWorkspaceAsync() => Task.FromResult<Workspace>(_workspace);

        /// <summary>
        /// Reads the caret as file:line:column (1-based) and returns the symbol declared or referenced there.
        /// </summary>
        public async Task<Maybe<RoslynSymbol>> TryGetCurrentRoslynSymbolAsync()
        {
            Console.Write("Caret (file:line:column): ");
            var parts = Console.ReadLine()?.Trim().Split(':');
            if (parts == null || parts.Length < 3 || !int.TryParse(parts[parts.Length - 2], out var line) || !int.TryParse(parts[parts.Length - 1], out var column))
                return Maybe<RoslynSymbol>.Nothing;

            var filePath = string.Join(":", parts.Take(parts.Length - 2));
            var solution = _workspace.CurrentSolution;
            var document = solution.Projects.SelectMany(i => i.Documents).FirstOrDefault(i => IsFile(i, filePath));
            if (document == null)
                return Maybe<RoslynSymbol>.Nothing;

            var text = await document.GetTextAsync().ConfigureAwait(false);
            if (line < 1 || line > text.Lines.Count)
                return Maybe<RoslynSymbol>.Nothing;

            var position = Math.Min(text.Lines[line - 1].Start + Math.Max(column - 1, 0), text.Lines[line - 1].End);
            var semanticModel = await document.GetSemanticModelAsync().ConfigureAwait(false);
            var symbol = await SymbolFinder.FindSymbolAtPositionAsync(semanticModel, position, _workspace).ConfigureAwait(false)
                         ?? semanticModel.GetEnclosingSymbol(position);

            // The symbol at the caret need not be one the model holds (e.g. a local variable), so it gets a version 1 id,
            // which any symbol has; the commands take the modeled symbols it stands for.
            var project = document.Project;
            return symbol == null
                ? Maybe<RoslynSymbol>.Nothing
                : new RoslynSymbol(RoslynSymbolHelper.CreateSymbolId(symbol), symbol, solution, project.Name, project.Name).ToMaybe();
        }

        public bool HasSource(RoslynSymbol roslynSymbol) => roslynSymbol.NativeSymbol.Locations.Any(i => i.IsInSource);

        /// <summary>
        /// Prints where the source is, as the document window would show it.
        /// </summary>
        public Task ShowSourceAsync(RoslynSymbol roslynSymbol)
        {
            var location = roslynSymbol.NativeSymbol.Locations.FirstOrDefault(i => i.IsInSource);
            if (location != null)
            {
                var span = location.GetLineSpan();
                Console.WriteLine($"Source of {roslynSymbol.NativeSymbol.Name}: {span.Path}:{span.StartLinePosition.Line + 1}:{span.StartLinePosition.Character + 1}");
            }

            return Task.CompletedTask;
        }

        public IAsyncEnumerable<RoslynSymbol> GetSymbolsBySolutionItemsAsync(SolutionItems solutionItems, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException("Solution Explorer items come with the Roslyn workspace.");
        }

        public Task<IReadOnlyCollection<Document>> GetDocumentsByFilePathsAsync(ISet<string> filePaths)
        {
            IReadOnlyCollection<Document> documents = _workspace.CurrentSolution.Projects.SelectMany(i => i.Documents)
                .Where(i => filePaths.Any(filePath => IsFile(i, filePath)))
                .ToList();
            return Task.FromResult(documents);
        }

        public async IAsyncEnumerable<RoslynSymbol> GetDeclaredNamespaceAndTypeSymbolsFromDocumentAsync(Document document,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var syntaxRoot = await document.GetSyntaxRootAsync(cancellationToken).ConfigureAwait(false);
            var semanticModel = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);

            var declarations = syntaxRoot.DescendantNodes()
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
                await foreach (var roslynSymbol in GetDeclaredNamespaceAndTypeSymbolsFromDocumentAsync(document, cancellationToken).ConfigureAwait(false))
                    yield return roslynSymbol;
            }
        }

        private static bool IsFile(Document document, string filePath)
            => string.Equals(document.FilePath, Path.GetFullPath(filePath), StringComparison.Ordinal)
               || string.Equals(document.Name, filePath, StringComparison.Ordinal);
    }
}
