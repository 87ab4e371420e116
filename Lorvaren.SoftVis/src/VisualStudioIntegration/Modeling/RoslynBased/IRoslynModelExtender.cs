/*
 * Declares how model nodes are extended with the nodes of their related Roslyn symbols, either for
 * a batch of nodes or one node at a time.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Modeling.Definition;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Extends model nodes with the nodes of their related Roslyn symbols.
    /// </summary>
    public interface IRoslynModelExtender
    {
        /// <summary>
        /// The batch form returns only a Task and does not report which relationships it found.
        /// </summary>
        Task ExtendModelNodesWithRelatedNodesAsync(IReadOnlyCollection<ModelNodeId> nodeIds,
            IRoslynModelState modelState, Solution solution, CancellationToken cancellationToken = default);

        /// <summary>
        /// The single-node form streams each relationship it finds. The relationship type and the
        /// cancellation token are optional.
        /// </summary>
        IAsyncEnumerable<RoslynRelationship> ExtendModelNodeWithRelatedNodesAsync(ModelNodeId nodeId,
            IRoslynModelState modelState, Solution solution, DirectedRelationshipType? directedRelationshipType = null,
            CancellationToken cancellationToken = default);
    }
}
