using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// The layout driver's own copy of a diagram node: what the layout needs of it, kept up to date from the diagram events,
    /// and the connectors and constraints the driver attached to it.
    /// </summary>
    public sealed class LayoutDriverNode
    {
        public DiagramNodeId Id { get; }
        public string Name { get; }
        public string Stereotype { get; }
        public DiagramNodeId? ParentId { get; set; }

        /// <summary>
        /// True when the node takes part in the layout itself; otherwise its ancestor stands for it.
        /// </summary>
        public bool IsInLayout { get; set; }
        public DiagramShapeLayoutMode LayoutMode { get; set; }
        public Point2D AbsoluteTopLeft { get; set; }
        public Size2D NodeTotalSize { get; set; }
        public Vector2D ChildrenAreaTopLeft { get; set; }
        public Size2D PreferredHeaderSize { get; set; }

        /// <summary>
        /// The size the link lengths were last computed for.
        /// </summary>
        public Size2D PreviousSize { get; set; }
        public int PositionConcurrencyToken { get; set; }
        public int SizeConcurrencyToken { get; set; }

        /// <summary>
        /// Child nodes that are not in layout and move with this node.
        /// </summary>
        public ICollection<LayoutDriverNode> DependentChildNodes { get; } = new HashSet<LayoutDriverNode>();

        /// <summary>
        /// Connectors whose layout target / source is this node.
        /// </summary>
        public ICollection<LayoutDriverConnector> IncomingConnectors { get; } = new HashSet<LayoutDriverConnector>();
        public ICollection<LayoutDriverConnector> OutgoingConnectors { get; } = new HashSet<LayoutDriverConnector>();

        /// <summary>
        /// The sibling X constraints that keep the children of this hierarchy node side by side.
        /// </summary>
        public IDictionary<(DiagramNodeId, DiagramNodeId), ConstraintId> ChildNodeIdPairToSiblingConstraintIdMap { get; } = new Dictionary<(DiagramNodeId, DiagramNodeId), ConstraintId>();

        private LayoutDriverNode(IDiagramNode diagramNode, DiagramNodeId? parentId)
        {
            Id = diagramNode.Id;
            Name = diagramNode.Name;
            Stereotype = diagramNode.Stereotype;
            ParentId = parentId;
            LayoutMode = diagramNode.LayoutMode;
            AbsoluteTopLeft = diagramNode.AbsoluteTopLeft;
            NodeTotalSize = diagramNode.NodeTotalSize;
            ChildrenAreaTopLeft = diagramNode.ChildrenAreaTopLeft;
            PreferredHeaderSize = diagramNode.PreferredHeaderSize;
            PreviousSize = diagramNode.NodeTotalSize;
        }

        public Rect2D AbsoluteRect => new Rect2D(AbsoluteTopLeft, NodeTotalSize);

        public IEnumerable<LayoutDriverConnector> AllConnectors => IncomingConnectors.Concat(OutgoingConnectors);

        public static LayoutDriverNode Create(IDiagramNode diagramNode, DiagramNodeId? parentId) => new LayoutDriverNode(diagramNode, parentId);

        public override string ToString() => $"{Name}({Id})";
    }
}
