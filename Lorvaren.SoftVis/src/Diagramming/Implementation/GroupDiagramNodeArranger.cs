using System;
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// A group node (e.g. a namespace) is its header over a children area that holds its children where the layout
    /// put them, with padding around them.
    /// </summary>
    public sealed class GroupDiagramNodeArranger : IGroupDiagramNodeArranger
    {
        private readonly IDiagramFeatureProvider _diagramFeatureProvider;

        public GroupDiagramNodeArranger(IDiagramFeatureProvider diagramFeatureProvider)
        {
            _diagramFeatureProvider = diagramFeatureProvider;
        }

        /// <summary>
        /// Without children the area has its min size at its current place.
        /// </summary>
        public Rect2D CalculateChildrenAreaMinRect(IDiagramNode node, IEnumerable<IDiagramNode> children)
        {
            var childrenRect = children.Select(i => i.AbsoluteRect).Union();
            var minSize = _diagramFeatureProvider.GroupNodeChildrenAreaMinSize;

            return childrenRect.IsUndefined()
                ? new Rect2D(node.AbsoluteTopLeft + node.ChildrenAreaTopLeft, minSize)
                : childrenRect.WithMargin(new Margin(_diagramFeatureProvider.GroupChildrenAreaPadding)).WithMinSize(minSize);
        }

        /// <summary>
        /// The node is placed so that its children area just holds its children.
        /// </summary>
        public DiagramNodeArrangement CalculateDefaultArrangement(IDiagramNode node, IEnumerable<IDiagramNode> children)
        {
            var childrenAreaRect = CalculateChildrenAreaMinRect(node, children);
            var childrenAreaTopLeft = GetChildrenAreaTopLeft(node);
            var nodeSize = GetNodeSize(node, childrenAreaRect.Size);

            return new DiagramNodeArrangement(node.Id, new Rect2D(childrenAreaRect.TopLeft + childrenAreaTopLeft * -1, nodeSize),
                DiagramNodeHelper.GetHeaderSize(nodeSize, childrenAreaTopLeft), childrenAreaTopLeft, childrenAreaRect.Size);
        }

        /// <summary>
        /// The children area grows by the resize vector, but not below its min size.
        /// </summary>
        public DiagramNodeArrangement CalculateResizedArrangement(IDiagramNode node, Vector2D resizeVector)
        {
            var childrenAreaTopLeft = GetChildrenAreaTopLeft(node);
            var childrenAreaSize = new Size2D(node.ChildrenAreaSize.Width + resizeVector.Dx, node.ChildrenAreaSize.Height + resizeVector.Dy)
                .AtLeast(_diagramFeatureProvider.GroupNodeChildrenAreaMinSize);
            var nodeSize = GetNodeSize(node, childrenAreaSize);

            return new DiagramNodeArrangement(node.Id, new Rect2D(node.AbsoluteTopLeft, nodeSize),
                DiagramNodeHelper.GetHeaderSize(nodeSize, childrenAreaTopLeft), childrenAreaTopLeft, childrenAreaSize);
        }

        /// <summary>
        /// The node keeps its current rect and grows only as much as needed to hold its children.
        /// </summary>
        public DiagramNodeArrangement CalculateMinimallyExtendedArrangement(IDiagramNode node, IEnumerable<IDiagramNode> children)
        {
            var defaultArrangement = CalculateDefaultArrangement(node, children);
            var nodeRect = node.AbsoluteRect.Union(defaultArrangement.NewRect);
            var childrenAreaTopLeft = GetChildrenAreaTopLeft(node);
            var border = _diagramFeatureProvider.ChildrenAreaBorder;
            var childrenAreaSize = new Size2D(nodeRect.Width - childrenAreaTopLeft.Dx - border.Right, nodeRect.Height - childrenAreaTopLeft.Dy - border.Bottom);

            return new DiagramNodeArrangement(node.Id, nodeRect,
                DiagramNodeHelper.GetHeaderSize(nodeRect.Size, childrenAreaTopLeft), childrenAreaTopLeft, childrenAreaSize);
        }

        private Vector2D GetChildrenAreaTopLeft(IDiagramNode node)
        {
            var headerSize = node.PreferredHeaderSize.AtLeast(_diagramFeatureProvider.GetHeaderMinSize(node.Stereotype));
            return new Vector2D(_diagramFeatureProvider.ChildrenAreaBorder.Left, headerSize.Height);
        }

        private Size2D GetNodeSize(IDiagramNode node, Size2D childrenAreaSize)
        {
            var border = _diagramFeatureProvider.ChildrenAreaBorder;
            var headerSize = node.PreferredHeaderSize.AtLeast(_diagramFeatureProvider.GetHeaderMinSize(node.Stereotype));

            return new Size2D(
                Math.Max(headerSize.Width, border.Left + childrenAreaSize.Width + border.Right),
                headerSize.Height + childrenAreaSize.Height + border.Bottom);
        }
    }
}
