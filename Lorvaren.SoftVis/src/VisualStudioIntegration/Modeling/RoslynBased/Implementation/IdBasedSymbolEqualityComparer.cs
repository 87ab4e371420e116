namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    using System.Collections.Generic;
    using Microsoft.CodeAnalysis;

    /// <summary>
    /// A symbol comparer that makes a good job of comparing symbols.
    /// Microsoft.CodeAnalysis.SymbolEqualityComparer does not because it cannot distinguish a source/metadata symbol
    /// from its try-to-resolved counterpart.
    /// </summary>
    public sealed class IdBasedSymbolEqualityComparer : IEqualityComparer<ISymbol>
    {
        private readonly IRoslynSymbolIdFactory _idFactory;
        private readonly IRoslynSymbolToModelTranslator _modelTranslator;

        public IdBasedSymbolEqualityComparer(IRoslynSymbolIdFactory idFactory, IRoslynSymbolToModelTranslator modelTranslator)
        {
            _idFactory = idFactory;
            _modelTranslator = modelTranslator;
        }

        public bool Equals(ISymbol x, ISymbol y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            // A symbol the translator does not model is never equal to anything, not even to
            // itself, because no id is created for it.
            return _modelTranslator.IsModeledSymbol(x) && _modelTranslator.IsModeledSymbol(y) &&
                _idFactory.Create(x) == _idFactory.Create(y);
        }

        public int GetHashCode(ISymbol obj)
        {
            // All unmodeled symbols hash to 0. That fits Equals, since they never match any
            // symbol.
            return _modelTranslator.IsModeledSymbol(obj) ? _idFactory.Create(obj).GetHashCode() : 0;
        }
    }
}
