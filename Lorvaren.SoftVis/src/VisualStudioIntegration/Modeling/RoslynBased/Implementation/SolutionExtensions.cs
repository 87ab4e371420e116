/*
 * Walks a Roslyn solution project by project and gathers compilations, symbols and types from it.
 * GetCompilationsAsync is the shared source: ExecuteRelatedSymbolFinderVisitorAsync and
 * FindAllDerivedTypesInSolutionAsync both pull compilations from it. The related-symbol search
 * maps a base symbol to its counterpart in each compilation. It then runs a fresh visitor over
 * that compilation's assembly and its referenced assemblies. The derived-type lookups delegate to
 * SymbolFinder and block until its task completes, so they return plain enumerables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util.Collections;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Extension methods for Roslyn's Solution type.
    /// </summary>
    public static class SolutionExtensions
    {
        /// <summary>
        /// Returns multiple Compilation instances, one for each project in the solution.
        /// </summary>
        public static async IAsyncEnumerable<Compilation> GetCompilationsAsync(this Solution solution,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Projects are visited one at a time in solution order, and languages are not filtered
            // here.
            foreach (Project project in solution.Projects.WhereNotNull())
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Roslyn returns a null compilation for a project that cannot produce one, so such
                // projects are skipped rather than ending the sequence.
                var compilation = await project.GetCompilationAsync(cancellationToken).ConfigureAwait(false);
                if (compilation != null)
                    yield return compilation;
            }
        }

        /// <summary>
        /// Executes a function on a collection of projects and returns the returned symbols.
        /// </summary>
        public static async IAsyncEnumerable<TSymbol> ExecuteForAllProjectsAsync<TSymbol>(this Solution solution,
            Func<Project, Task<IEnumerable<TSymbol>>> projectToSymbolsAsyncFunc, 
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
            where TSymbol : ISymbol
        {
            // Unlike GetCompilationsAsync, this keeps only C# projects, so projects in other
            // languages never reach the callback.
            var projects = solution.Projects.Where(i => i.Language == LanguageNames.CSharp);

            foreach (var project in projects)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Each project's whole symbol collection is awaited before any of its symbols are
                // yielded. The next project starts only after the consumer has drained this one.
                var symbols = await projectToSymbolsAsyncFunc(project).ConfigureAwait(false);
                foreach (var symbol in symbols)
                    yield return symbol;
            }
        }

        /// <summary>
        /// Executes a symbol visitor for each counterpart of the base symbol in every compilation of the solution
        /// and returns the related symbols that the visitors found.
        /// </summary>
        public static async IAsyncEnumerable<ISymbol> ExecuteRelatedSymbolFinderVisitorAsync<TSymbol>(this Solution solution,
            TSymbol baseSymbol, Func<TSymbol, RelatedSymbolFinderVisitorBase> symbolVisitorCreatorFunc, 
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
            where TSymbol : ISymbol
        {
            await foreach (var compilation in solution.GetCompilationsAsync(cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // A base symbol can have several counterparts in one compilation. Each counterpart
                // gets its own visitor, and the result selector discards the counterpart so that
                // only the related symbols remain. Duplicates across counterparts or compilations
                // are not removed.
                var symbols = SymbolFinder.FindSimilarSymbols(baseSymbol, compilation)
                    .SelectMany(baseSymbolInCompilation => ExecuteVisitor(baseSymbolInCompilation, compilation, symbolVisitorCreatorFunc),
                        (baseSymbolInCompilation, relatedSymbol) => relatedSymbol);
                foreach (var symbol in symbols)
                    yield return symbol;
            }
        }

        /// <summary>
        /// Returns the types in the solution that derive from or implement the given type, directly or not.
        /// </summary>
        public static IEnumerable<INamedTypeSymbol> FindReferencesAndGetDerivedTypesAsync(this Solution solution,
            INamedTypeSymbol typeSymbol, CancellationToken cancellationToken = default)
        {
            // Interfaces need both derived interfaces and implementing types, while classes only
            // need derived classes. Both searches are transitive.
            var derivedTypesTask = typeSymbol.TypeKind == TypeKind.Interface
                ? FindDerivedInterfacesAndImplementationsAsync(solution, typeSymbol, cancellationToken)
                : SymbolFinder.FindDerivedClassesAsync(typeSymbol, solution, transitive: true, cancellationToken: cancellationToken);

            // This blocks the calling thread until the search finishes.
            return derivedTypesTask.GetAwaiter().GetResult();
        }

        private static async Task<IEnumerable<INamedTypeSymbol>> FindDerivedInterfacesAndImplementationsAsync(Solution solution,
            INamedTypeSymbol interfaceSymbol, CancellationToken cancellationToken)
        {
            // The two searches run one after the other. The result lists derived interfaces first,
            // then implementations, with no deduplication.
            var derivedInterfaces = await SymbolFinder.FindDerivedInterfacesAsync(interfaceSymbol, solution, transitive: true, cancellationToken: cancellationToken).ConfigureAwait(false);
            var implementations = await SymbolFinder.FindImplementationsAsync(interfaceSymbol, solution, transitive: true, cancellationToken: cancellationToken).ConfigureAwait(false);
            return derivedInterfaces.Concat(implementations);
        }

        /// <summary>
        /// Returns the types declared in the solution's source that the filter accepts.
        /// </summary>
        public static IEnumerable<INamedTypeSymbol> FindAllDerivedTypesInSolutionAsync(this Solution solution,
            Func<INamedTypeSymbol, bool> filter, CancellationToken cancellationToken = default)
        {
            // Every compilation is built and collected into a list before any filtering happens,
            // and the caller is blocked until then.
            var compilations = solution.GetCompilationsAsync(cancellationToken).ToListAsync(cancellationToken).AsTask().GetAwaiter().GetResult();
            // The filter is applied lazily, each time the returned sequence is enumerated.
            return compilations.SelectMany(i => GetAllTypes(i.Assembly.GlobalNamespace)).Where(filter);
        }

        /// <summary>
        /// Namespaces are recursed into but never returned. A type is returned before its nested
        /// types, so namespace N holding class A with nested class B yields A, then B.
        /// </summary>
        private static IEnumerable<INamedTypeSymbol> GetAllTypes(INamespaceOrTypeSymbol namespaceOrTypeSymbol)
            => namespaceOrTypeSymbol.GetMembers().OfType<INamespaceOrTypeSymbol>()
                .SelectMany(i => i is INamedTypeSymbol namedTypeSymbol ? GetAllTypes(i).Prepend(namedTypeSymbol) : GetAllTypes(i));

        private static IEnumerable<ISymbol> ExecuteVisitor<TSymbol>(TSymbol baseSymbol, Compilation compilation,
            Func<TSymbol, RelatedSymbolFinderVisitorBase> symbolVisitorCreatorFunc) where TSymbol : ISymbol
        {
            // A new visitor is created for each counterpart, so its RelatedSymbols holds only what
            // this call found.
            var visitor = symbolVisitorCreatorFunc(baseSymbol);
            // The same visitor walks the compilation's own assembly first and then each referenced
            // assembly, adding to one result set. References that map to a module or to nothing
            // are dropped before visiting.
            compilation.Assembly.Accept(visitor);

            // Visit referenced assemblies.
            foreach (var referencedAssemblySymbol in compilation.References.Select(compilation.GetAssemblyOrModuleSymbol).WhereNotNull().OfType<IAssemblySymbol>())
                referencedAssemblySymbol.Accept(visitor);
    
            // The visitor's accumulated results are returned as they stand.
            return visitor.RelatedSymbols;
        }
    }
}
