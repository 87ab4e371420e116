/*
 * Supplies an IdBasedSymbolEqualityComparer to code that compares symbols.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    public interface IIdBasedSymbolEqualityComparerProvider
    {
        IdBasedSymbolEqualityComparer Get();
    }
}
