namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    using System;

    /// <summary>
    /// Provides <see cref="IdBasedSymbolEqualityComparer"/> instances.
    /// Using this indirection breaks the initialization dependency loop between
    /// <see cref="IdBasedSymbolEqualityComparer"/> and <see cref="IRoslynSymbolToModelTranslator"/>.
    /// </summary>
    public sealed class IdBasedSymbolEqualityComparerProvider : IIdBasedSymbolEqualityComparerProvider
    {
        private readonly Lazy<IdBasedSymbolEqualityComparer> _lazy;

        public IdBasedSymbolEqualityComparerProvider(IRoslynSymbolIdFactory roslynSymbolIdFactory,
            IRoslynSymbolToModelTranslator modelTranslator)
        {
            // The comparer is built on the first Get rather than here, so the translator need not
            // be usable yet. Lazy's default mode creates one shared instance across threads.
            _lazy = new Lazy<IdBasedSymbolEqualityComparer>(() => new IdBasedSymbolEqualityComparer(roslynSymbolIdFactory, modelTranslator));
        }

        public IdBasedSymbolEqualityComparer Get() => _lazy.Value;
    }
}
