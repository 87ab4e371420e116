using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Provides access to Roslyn's workspace.
    /// </summary>
    public interface IRoslynWorkspaceProvider
    {
        /// <summary>
        /// Returns a thread-safe data structure that contains the up-to-date source code model (Roslyn).
        /// </summary>
        /// <returns></returns>
        Task<Workspace> GetWorkspaceAsync();

        /// <summary>
        /// Returns the active document's active element wrapped in a roslyn symbol, if there is one.
        /// </summary>
        /// <returns></returns>
        Task<Maybe<RoslynSymbol>> TryGetCurrentRoslynSymbolAsync();

        /// <summary>
        /// Determines whether the given element has source associated with it.
        /// </summary>
        /// <param name="roslynSymbol"></param>
        /// <returns>True, if the given element has associated source.</returns>
        bool HasSource(RoslynSymbol roslynSymbol);

        /// <summary>
        /// If the given element has any source associated with it then shows
        /// one of the source files in the document window.
        /// </summary>
        /// <param name="roslynSymbol"></param>
        Task ShowSourceAsync(RoslynSymbol roslynSymbol);

        /// <summary>
        /// Returns all model elements that are children of the given solution items.
        /// </summary>
        /// <param name="solutionItems"></param>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns></returns>
        IAsyncEnumerable<RoslynSymbol> GetSymbolsBySolutionItemsAsync(SolutionItems solutionItems,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns Roslyn documents that have the given full paths.
        /// </summary>
        /// <param name="filePaths"></param>
        /// <returns></returns>
        Task<IReadOnlyCollection<Document>> GetDocumentsByFilePathsAsync(ISet<string> filePaths);

        /// <summary>
        /// Executes a Roslyn query on the given documents and returns all namespaces&types
        /// that are declared inside these documents.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns></returns>
        IAsyncEnumerable<RoslynSymbol> GetDeclaredNamespaceAndTypeSymbolsFromDocumentAsync(Document document,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Executes a Roslyn query on the given documents and returns all namespaces&types
        /// that are declared inside these documents.
        /// </summary>
        /// <param name="documents"></param>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns></returns>
        IAsyncEnumerable<RoslynSymbol> GetDeclaredNamespaceAndTypeSymbolsFromDocumentsAsync(IEnumerable<Document> documents, 
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
