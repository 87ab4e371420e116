using System.Collections.Generic;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Provides an <see cref="IDiagramNode"/> comparer implementation.
    /// </summary>
    public interface IDiagramNodeComparerProvider
    {
        /// <summary>
        /// Used where a stable ordering of nodes is needed.
        /// </summary>
        IComparer<IDiagramNode> GetComparer();
    }
}
