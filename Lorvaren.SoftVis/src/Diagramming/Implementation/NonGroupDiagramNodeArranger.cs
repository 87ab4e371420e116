using System;
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// A non-group node (e.g. a type) is its header over a children area in which its children (e.g. its members)
    /// are stacked.
    /// </summary>
    public sealed class NonGroupDiagramNodeArranger : INonGroupDiagramNodeArranger
    {
        private readonly IDiagramFeatureProvider _diagramFeatureProvider;

        public NonGroupDiagramNodeArranger(IDiagramFeatureProvider diagramFeatureProvider)
        {
            _diagramFeatureProvider = diagramFeatureProvider;
        }

        public double CalculateChildrenAreaHeightWithoutBorder(IReadOnlyCollection<IDiagramNode> childNodes)
        {
            return childNodes.Sum(i => i.NodeTotalSize.Height);
        }

        /// <summary>
        /// The size grows by the resize vector, but not below the default size.
        /// </summary>
        public Size2D CalculateResizedTotalSize(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, Vector2D resizeVector)
        {
            var resizedSize = new Size2D(node.NodeTotalSize.Width + resizeVector.Dx, node.NodeTotalSize.Height + resizeVector.Dy);
            return resizedSize.AtLeast(CalculateDefaultNodeSize(node, childNodes));
        }

        /// <summary>
        /// As wide as the widest of the header and the children, as high as the header and the children together.
        /// </summary>
        public Size2D CalculateDefaultNodeSize(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes)
        {
            return CalculateNodeSize(node, childNodes, i => i.NodeTotalSize);
        }

        public Size2D CalculateNodeSizeAfterAddingChild(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, IDiagramNode newChildNode)
        {
            return CalculateDefaultNodeSize(node, childNodes.Where(i => i.Id != newChildNode.Id).Append(newChildNode).ToList());
        }

        public Size2D CalculateNodeSizeAfterRemovingChild(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, IDiagramNode exChildNode)
        {
            return CalculateDefaultNodeSize(node, childNodes.Where(i => i.Id != exChildNode.Id).ToList());
        }

        /// <summary>
        /// Like the default size, but each child counts with its preferred header size only.
        /// </summary>
        public Size2D CalculateNodeSizeByPreferredHeaderSizes(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes)
        {
            return CalculateNodeSize(node, childNodes, i => i.PreferredHeaderSize);
        }

        private Size2D CalculateNodeSize(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, Func<IDiagramNode, Size2D> getChildSize)
        {
            var headerSize = GetHeaderSize(node);
            if (childNodes.Count == 0)
                return headerSize;

            var border = _diagramFeatureProvider.ChildrenAreaBorder;
            return new Size2D(
                Math.Max(headerSize.Width, border.Left + childNodes.Max(i => getChildSize(i).Width) + border.Right),
                headerSize.Height + childNodes.Sum(i => getChildSize(i).Height) + border.Bottom);
        }

        /// <summary>
        /// The header keeps its height and takes the new width; the children area gets the rest, but never less
        /// than its children need.
        /// </summary>
        public DiagramNodeArrangement CalculateArrangementWithNewTotalSize(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, Size2D newTotalSize)
        {
            var border = _diagramFeatureProvider.ChildrenAreaBorder;
            var headerHeight = GetHeaderSize(node).Height;
            var childrenAreaTopLeft = new Vector2D(border.Left, headerHeight);
            var childrenAreaSize = childNodes.Count == 0
                ? Size2D.Zero
                : new Size2D(
                    newTotalSize.Width - border.Left - border.Right,
                    Math.Max(newTotalSize.Height - headerHeight - border.Bottom, CalculateChildrenAreaHeightWithoutBorder(childNodes)));

            return new DiagramNodeArrangement(node.Id, new Rect2D(node.AbsoluteTopLeft, newTotalSize),
                DiagramNodeHelper.GetHeaderSize(newTotalSize, childrenAreaTopLeft), childrenAreaTopLeft, childrenAreaSize);
        }

        public DiagramNodeArrangement CalculateDefaultArrangement(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes)
        {
            return CalculateArrangementWithNewTotalSize(node, childNodes, CalculateDefaultNodeSize(node, childNodes));
        }

        public DiagramNodeArrangement CalculateResizedArrangement(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, Vector2D resizeVector)
        {
            return CalculateArrangementWithNewTotalSize(node, childNodes, CalculateResizedTotalSize(node, childNodes, resizeVector));
        }

        private Size2D GetHeaderSize(IDiagramNode node)
        {
            return node.PreferredHeaderSize.AtLeast(_diagramFeatureProvider.GetHeaderMinSize(node.Stereotype));
        }
    }
}
