using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Modeling.Definition;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Keeps the Roslyn model in step with a changed solution.
    /// </summary>
    public interface IRoslynModelUpdater
    {
        Task UpdateModelNodesAsync(IReadOnlyCollection<ModelNodeId> nodeIds, Solution solution,
            IRoslynModelState modelState, bool updateRelatedNodesToo = true, CancellationToken cancellationToken = default);
    }
}
