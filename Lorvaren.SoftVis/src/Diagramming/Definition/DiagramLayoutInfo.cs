using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The result of a layout iteration: the new rects of nodes and groups, with the concurrency tokens
    /// of the node state that the layout was computed from.
    /// </summary>
    public sealed class DiagramLayoutInfo
    {
        private readonly List<NodeLayoutInfo> _nodes;
        private readonly List<GroupLayoutInfo> _groups;

        public DiagramLayoutInfo()
            : this(Enumerable.Empty<NodeLayoutInfo>(), Enumerable.Empty<GroupLayoutInfo>())
        {
        }

        public DiagramLayoutInfo(IEnumerable<NodeLayoutInfo> nodes, IEnumerable<GroupLayoutInfo> groups)
        {
            _nodes = nodes.ToList();
            _groups = groups.ToList();
        }

        public IEnumerable<NodeLayoutInfo> Nodes => _nodes;
        public IEnumerable<GroupLayoutInfo> Groups => _groups;

        public void AddNode(DiagramNodeId diagramNodeId, Rect2D newRect, int positionConcurrencyToken)
        {
            _nodes.Add(new NodeLayoutInfo(diagramNodeId, newRect, positionConcurrencyToken));
        }

        public void AddGroup(DiagramNodeId diagramNodeId, Rect2D newRect, int positionConcurrencyToken, int sizeConcurrencyToken, Rect2D childrenAreaRect)
        {
            _groups.Add(new GroupLayoutInfo(diagramNodeId, newRect, positionConcurrencyToken, sizeConcurrencyToken, childrenAreaRect));
        }
    }
}
