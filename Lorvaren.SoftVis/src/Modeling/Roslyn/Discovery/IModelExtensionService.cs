using System.Collections.Generic;
using System.Threading;
using Lorvaren.Util.TaskMonitoring;

namespace Lorvaren.SoftVis.Modeling.Roslyn.Discovery
{
    /// <summary>
    /// Discovers details of software model elements.
    /// Depends on a live (ie. not serialized) Roslyn model.
    /// </summary>
    public interface IModelExtensionService
    {
        /// <summary>
        /// Gradual wave-by-wave discovery of new relationships from the given seed symbols.
        /// Leaves the hierarchical relationships above and below (supertypes, subtypes) to discoverHierarchyExtension
        /// Fast operation that yields partial results.
        ///
        /// The operation runs on the thread pool.
        /// On every item returned by the enumeration the caller is responsible for switching to a UI thread if needed.
        /// The operation is cancellable by the caller (directly or through the progress object).
        /// </summary>
        /// <param name="seeds">The symbols to start with.</param>
        /// <param name="priority">Priority info for task-monitoring.</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns>
        /// An enumeration that returns new symbols and relationships connected to the seed symbols.
        /// Symbols emitted earlier are closer to seed symbols that ones emitted later.
        /// The symbol & relationship discovery should be done right after emitting the data on the UI thread.
        /// </returns>
        IAsyncEnumerable<DiscoveryResult> DiscoverFastAsync(IReadOnlyCollection<RoslynSymbol> seeds,
            TaskPriority priority, CancellationToken cancellationToken);

        /// <summary>
        /// Gradual wave-by-wave discovery of new relationships from the given seed symbols.
        /// Leaves the hierarchical relationships above and below (supertypes, subtypes) to discoverHierarchyExtension
        /// Slow operation that yields partial results.
        ///
        /// The operation runs on the thread pool.
        /// On every item returned by the enumeration the caller is responsible for switching to a UI thread if needed.
        /// The operation is cancellable by the caller (directly or through the progress object).
        /// </summary>
        /// <param name="seeds">The symbols to start with.</param>
        /// <param name="priority">Priority info for task-monitoring.</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns>
        /// An enumeration that returns new symbols and relationships connected to the seed symbols.
        /// Symbols emitted earlier are closer to seed symbols that ones emitted later.
        /// The symbol & relationship discovery should be done right after emitting the data on the UI thread.
        /// </returns>
        IAsyncEnumerable<DiscoveryResult> DiscoverSlowAsync(IReadOnlyCollection<RoslynSymbol> seeds,
            TaskPriority priority, CancellationToken cancellationToken);

        /// <summary>
        /// Returns symbols in a hierarchical relationship chain connected to the seed symbol via the given hierarchy relationship types.
        ///
        /// The operation runs on the thread pool.
        /// On every item returned by the enumeration the caller is responsible for switching to a UI thread if needed.
        /// The operation is cancellable by the caller (directly or through the progress object).
        /// </summary>
        /// <param name="seedSymbol"></param>
        /// <param name="hierarchyRelationshipTypes"></param>
        /// <param name="priority">Priority info for task-monitoring.</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns></returns>
        IAsyncEnumerable<RoslynSymbol> DiscoverHierarchySymbolsAsync(RoslynSymbol seedSymbol,
            IReadOnlyCollection<DirectedRelationshipType> hierarchyRelationshipTypes,
            TaskPriority priority, CancellationToken cancellationToken);
    }
}
