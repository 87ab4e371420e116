namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.CodeAnalysis;

    /// <summary>
    /// Extension methods for <see cref="IAssemblySymbol"/>.
    /// </summary>
    public static class AssemblySymbolExtensions
    {
        /// <summary>
        /// Checks if the assembly contains type forwards and has at most one type definition.
        /// For such an assembly resolving a type from the referencing assembly leads to the actual type
        /// definition located inside this assembly.
        /// </summary>
        /// <returns>True if the assembly is a type forwarding one.</returns>
        public static bool IsTypeForwardingAssembly(this IAssemblySymbol assemblySymbol)
        {
            var typeCount = assemblySymbol.TypeNames.Count;
            // Forwarding alone is not enough. An assembly with two or more type names is never
            // treated as forwarding, and one with no forwarded types never is either.
            return assemblySymbol.GetForwardedTypes().Length > 0 && typeCount <= 1;
        }

        public static bool HasReferenceTo(this IAssemblySymbol assemblySymbol, IAssemblySymbol otherSymbol, IdBasedSymbolEqualityComparer symbolEqualityComparer)
            => assemblySymbol.GetReferencedAssemblySymbols().Any(i => symbolEqualityComparer.Equals(i, otherSymbol));

        /// <remarks>Only referenced assemblies can contain type forwards so if <paramref name="assemblySymbol"/> contains forwarded
        /// types then all referenced assemblies would be needed to resolve those type forwards.</remarks>
        public static IEnumerable<IAssemblySymbol> GetReferencedAssemblySymbols(this IAssemblySymbol assemblySymbol)
            => assemblySymbol.Modules.SelectMany(i => i.ReferencedAssemblySymbols);
    }
}
