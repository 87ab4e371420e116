/*
 * Wraps a Roslyn symbol with its id from the id factory, its solution and the name of the first
 * project whose assembly name equals the symbol's own or containing assembly name, used as both
 * display and unique project name; with no such project both names are null. CreateFrom and
 * Normalize build on Create and can carry over the project names of the symbol they start from.
 */
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Creates <see cref="RoslynSymbol"/>s with the ids of the given id factory. The project names are those of the
    /// project that compiles the symbol's assembly, if the solution has one.
    /// </summary>
    public sealed class RoslynSymbolFactory : IRoslynSymbolFactory
    {
        private readonly IRoslynSymbolIdFactory _roslynSymbolIdFactory;

        public RoslynSymbolFactory(IRoslynSymbolIdFactory roslynSymbolIdFactory)
        {
            _roslynSymbolIdFactory = roslynSymbolIdFactory;
        }

        public RoslynSymbol Create(ISymbol symbol, Solution solution)
        {
            var assemblyName = (symbol as IAssemblySymbol ?? symbol.ContainingAssembly)?.Name;
            var project = solution.Projects.FirstOrDefault(i => i.AssemblyName == assemblyName);
            return new RoslynSymbol(_roslynSymbolIdFactory.Create(symbol), symbol, solution, project?.Name, project?.Name);
        }

        /// <summary>
        /// keepProjectNames keeps the starting symbol's project instead of the one Create finds for
        /// the new symbol's assembly.
        /// </summary>
        public RoslynSymbol CreateFrom(RoslynSymbol roslynSymbol, ISymbol symbol, bool keepProjectNames)
        {
            var newRoslynSymbol = Create(symbol, roslynSymbol.Solution);
            return keepProjectNames
                ? newRoslynSymbol.WithProjectName(roslynSymbol.ProjectDisplayName, roslynSymbol.ProjectUniqueName)
                : newRoslynSymbol;
        }

        /// <summary>
        /// Only named types not yet normalized are replaced, and the replacement keeps the
        /// original's project names, not those found for the normalized symbol's assembly.
        /// </summary>
        public RoslynSymbol Normalize(RoslynSymbol roslynSymbol)
            => roslynSymbol.NativeSymbol is INamedTypeSymbol namedTypeSymbol && !namedTypeSymbol.IsNormalized()
                ? Create(namedTypeSymbol.Normalize(), roslynSymbol.Solution).WithProjectName(roslynSymbol.ProjectDisplayName, roslynSymbol.ProjectUniqueName)
                : roslynSymbol;
    }
}
