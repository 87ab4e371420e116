/*
 * Builds display names for RoslynSymbol wrappers and finds the matching symbol in another solution
 * snapshot. For assembly symbols, the project display name is added when it differs from the
 * assembly name. Other symbols use the native symbol's own name methods. Matching returns at once
 * for the same solution. Otherwise it finds an assembly through its project's compilation, or any
 * other symbol through Roslyn's similar-symbol search. A candidate is accepted only if the
 * factory-built wrapper has the same Id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util;
using Lorvaren.Util.Logging;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using Serilog.Events;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Extensions for <see cref="RoslynSymbol"/>.
    /// </summary>
    public static class RoslynSymbolExtensions
    {
        public static string GetName(this RoslynSymbol roslynSymbol)
        {
            return roslynSymbol.NativeSymbol is IAssemblySymbol assemblySymbol
                ? GetAssemblySymbolName(assemblySymbol, roslynSymbol.ProjectDisplayName)
                : roslynSymbol.NativeSymbol.GetName();
        }

        private static string GetAssemblySymbolName(IAssemblySymbol assemblySymbol, string projectName)
        {
            var name = assemblySymbol.GetName();
            // Assembly "Core" seen from project "Core.Tests" gives "Core [Core.Tests]". A null
            // project name, or one equal to the assembly's Name, leaves the plain name.
            return projectName != null && projectName != assemblySymbol.Name ? $"{name} [{projectName}]" : name;
        }

        public static string GetFullName(this RoslynSymbol roslynSymbol)
        {
            return roslynSymbol.NativeSymbol is IAssemblySymbol assemblySymbol
                ? GetAssemblyFullName(assemblySymbol, roslynSymbol.ProjectDisplayName)
                : roslynSymbol.NativeSymbol.GetFullName();
        }

        private static string GetAssemblyFullName(IAssemblySymbol assemblySymbol, string projectName)
        {
            var name = assemblySymbol.GetFullName();
            // Unlike GetName, the project goes on a second line after "project: " instead of in
            // brackets.
            return projectName != null && projectName != assemblySymbol.Name ? $"{name}{Environment.NewLine}project: {projectName}" : name;
        }

        /// <summary>
        /// Tries to find the corresponding RoslynSymbol in the given solution.
        /// Compares symbols by their IDs.
        /// </summary>
        /// <param name="roslynSymbol">An existing RoslynSymbol.</param>
        /// <param name="solution">A solution.</param>
        /// <param name="roslynSymbolFactory">A factory.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>The matching symbol or an empty one.</returns>
        public static async Task<Maybe<RoslynSymbol>> TryFindInSolutionAsync(
            this RoslynSymbol roslynSymbol,
            Solution solution,
            IRoslynSymbolFactory roslynSymbolFactory,
            CancellationToken cancellationToken = default)
        {
            // A symbol already from this solution needs no search and is returned unchanged.
            if (solution == roslynSymbol.Solution)
                return Maybe.Create(roslynSymbol);

            using var operation = OperationEx.Time(LogEventLevel.Verbose, nameof(TryFindInSolutionAsync));

            var oldNativeSymbol = roslynSymbol.NativeSymbol;

            // The project lookup is used only for assemblies with a project unique name. Other
            // symbols, and assemblies without that name, go through the similar-symbol search, so
            // both branches must yield Maybe<ISymbol>.
            var newNativeSymbol = oldNativeSymbol is IAssemblySymbol
                                  && roslynSymbol.ProjectUniqueName != null
                ? (await TryFindSameAssemblySymbolByProjectNameAsync(roslynSymbol.ProjectUniqueName, solution, cancellationToken).ConfigureAwait(false)).OfType<ISymbol>()
                : await TryFindSimilarSymbolAsync(oldNativeSymbol, solution, cancellationToken).ConfigureAwait(false);

            if (newNativeSymbol.HasValue)
            {
                var newRoslynSymbol = roslynSymbolFactory.Create(newNativeSymbol.Value, solution);
                // The Id check rejects a candidate that maps to a different identity. That case
                // returns Nothing, the same as finding no candidate.
                if (roslynSymbol.Id == newRoslynSymbol.Id)
                    return newRoslynSymbol.ToMaybe();
            }

            return Maybe<RoslynSymbol>.Nothing;
        }

        private static async Task<Maybe<IAssemblySymbol>> TryFindSameAssemblySymbolByProjectNameAsync(
            string projectUniqueName,
            Solution solution,
            CancellationToken cancellationToken)
        {
            // Names are compared ordinally, so case matters, and the first project wins if names
            // repeat.
            var project = solution.Projects.FirstOrDefault(i => string.Equals(i.Name, projectUniqueName, StringComparison.Ordinal));
            if (project == null)
                return Maybe<IAssemblySymbol>.Nothing;

            var compilation = await project.GetCompilationAsync(cancellationToken).ConfigureAwait(false);
            // A project that yields no compilation gives Nothing instead of an assembly.
            if (compilation == null)
                return Maybe<IAssemblySymbol>.Nothing;

            return compilation.Assembly.ToMaybe();
        }

        private static async Task<Maybe<ISymbol>> TryFindSimilarSymbolAsync(ISymbol oldSymbol, Solution solution, CancellationToken cancellationToken)
        {
            // All compilations are awaited into a list first. The lazy SelectMany then runs
            // FindSimilarSymbols against each one and keeps only the found symbols.
            var allNativeSymbols = (await solution.GetCompilationsAsync(cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false))
                .SelectMany(compilation => SymbolFinder.FindSimilarSymbols(oldSymbol, compilation, cancellationToken), (compilation, symbol) => symbol);

            // Assemblies must match by AssemblyIdentity. Other candidates are ordered so those
            // with a source location come first, which prefers a source definition over metadata
            // copies. The stable sort keeps the search order among equals.
            return oldSymbol is IAssemblySymbol oldAssemblySymbol
                ? allNativeSymbols.OfType<IAssemblySymbol>()
                    .FirstOrDefault(i => i.Identity == oldAssemblySymbol.Identity)
                    .CastTo<ISymbol>()
                    .ToMaybe()
                : allNativeSymbols.OrderByDescending(i => i.Locations.Any(j => j.IsInSource)).FirstOrDefault().ToMaybe();
        }
    }
}
