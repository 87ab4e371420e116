/*
 * Adapts diagram nodes and connectors to a cola layout engine and turns the engine's node
 * positions back into diagram rectangles. Restart rebuilds everything: engine nodes numbered by
 * position, two-way maps between diagram node ids and engine nodes, and a map from engine links
 * back to edges. Update only rewrites the rects and fixed flags of nodes already known and
 * regenerates the hierarchy constraints, so Restart must run first. The engine reports progress
 * through OnLayoutUpdated, which builds a LayoutInfo stamped with the last version tag and hands
 * it to the optional callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cola;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util.Logging;
using QuickGraph;
using QuickGraph.Algorithms;
using OneOf;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// Convert the interface of my domain objects to adapt the cola.js diagram-layout library which
    /// operates on nodes with leftTop coordinate and width/height and edges with source and target node IDs.
    /// Colajs in diagram space of y pointing downwards.
    /// </summary>
    public sealed class ColaAdapter
    {
        /// <summary>
        /// Serves two roles: the fixed length of hierarchy links, and the gap added between node
        /// radii for all other links.
        /// </summary>
        public int LinkDistance { get; set; } = 60;
        /// <summary>
        /// Passed as the descendant gap for the vertical parent-child constraints.
        /// </summary>
        public int InheritanceDistance { get; set; } = 60;
        /// <summary>
        /// Passed both to the engine as its overlap gap and as the sibling gap in the horizontal
        /// sibling constraints.
        /// </summary>
        public int OverlapGap { get; set; } = 30;

        /// <summary>
        /// Each connector type listed here produces its own set of hierarchy constraints and gets
        /// the fixed LinkDistance; an empty sequence means no constraints at all.
        /// </summary>
        private readonly IEnumerable<string> _hierarchyConnectorTypes;
        private readonly Action<LayoutInfo> _layoutInfoCreatedCallback;
        private readonly bool _avoidOverlaps;
        private readonly double _convergenceThreshold;
        private readonly ColaLayout _colaLayout;

        /// <summary>
        /// Copied into every LayoutInfo; set again by both Restart and Update.
        /// </summary>
        private long _versionTag;
        private Dictionary<DiagramNodeId, GraphNode> _myNodesToColaNodes;
        private Dictionary<GraphNode, DiagramNodeId> _colaNodesToMyNodes;
        /// <summary>
        /// The Link objects created in ConfigureColaLayout are the keys, and CustomLinkDistance
        /// looks edges up with the links the engine hands it.
        /// </summary>
        private Dictionary<Link<OneOf<INode, int>>, LayoutEdge> _colaLinksToMyEdges;

        public ColaAdapter(IEnumerable<string> hierarchyConnectorTypes = null, Action<LayoutInfo> layoutInfoCreatedCallback = null, bool avoidOverlaps = true, double convergenceThreshold = 0.1)
        {
            _hierarchyConnectorTypes = hierarchyConnectorTypes ?? new string[0];
            _layoutInfoCreatedCallback = layoutInfoCreatedCallback;
            _avoidOverlaps = avoidOverlaps;
            _convergenceThreshold = convergenceThreshold;
            // The engine is given OnLayoutUpdated, which is how layout results reach
            // _layoutInfoCreatedCallback.
            _colaLayout = new ColaLayout(OnLayoutUpdated);
            _myNodesToColaNodes = new Dictionary<DiagramNodeId, GraphNode>();
            _colaNodesToMyNodes = new Dictionary<GraphNode, DiagramNodeId>();
            _colaLinksToMyEdges = new Dictionary<Link<OneOf<INode, int>>, LayoutEdge>();
        }

        /// <summary>
        /// Both counts reflect the last Restart, since Update adds no nodes or links.
        /// </summary>
        public int NodeCount => _colaNodesToMyNodes.Count;
        public int LinkCount => _colaLinksToMyEdges.Count;

        /// <summary>
        /// Creates a new layout based on the given shapes and connectors.
        /// Must be called once before any of the other methods.
        /// </summary>
        public void Restart(long versionTag, IEnumerable<LayoutNode> nodes, IEnumerable<LayoutEdge> connectors)
        {
            using (OperationEx.Time($"Restarting {nameof(ColaAdapter)} with {nameof(versionTag)}={versionTag}"))
            {
                // ToDictionary throws on a repeated id, so node and edge ids must each be unique.
                var nodeIdsToNodesMap = nodes.ToDictionary(i => i.Id);
                var edgeIdsToEdgesMap = connectors.ToDictionary(i => i.Id);

                // Configuration must finish before start; Restart and Update call start with
                // different arguments.
                ConfigureColaLayout(versionTag, nodeIdsToNodesMap, edgeIdsToEdgesMap, _avoidOverlaps);
                _colaLayout.start(20, 20, 20, 0, true);
            }
        }

        /// <summary>
        /// Incremental update of the current layout.
        /// Must call restart at least once before.
        /// Subsequent runs will produce layout info for new nodes and new/modified edges.
        /// </summary>
        public void Update(long versionTag, IEnumerable<LayoutNode> nodes, IEnumerable<LayoutEdge> edges)
        {
            using (OperationEx.Time($"Updating {nameof(ColaAdapter)} with {nameof(versionTag)}={versionTag}"))
            {
                var nodeIdsToNodesMap = nodes.ToDictionary(i => i.Id);
                var edgeIdsToEdgesMap = edges.ToDictionary(i => i.Id);

                // A node absent at the last Restart throws KeyNotFoundException in
                // UpdateNodeRects, and new edges create no links; they only feed the hierarchy
                // constraints.
                UpdateColaLayout(versionTag, nodeIdsToNodesMap, edgeIdsToEdgesMap);
                _colaLayout.start(1, 1, 1, 0, true);
            }
        }

        /// <summary>
        /// Returns whatever the engine's tick reports.
        /// </summary>
        public bool IterateOne()
        {
            using (OperationEx.Time($"Iterating {nameof(ColaAdapter)}"))
                return _colaLayout.tick();
        }

        public LayoutInfo GetLayoutInfo()
        {
            var nodeIdsToNodesMap = new Dictionary<DiagramNodeId, Rect2D>();

            // OfType skips any engine node that is not a GraphNode; every remaining node must be
            // in _colaNodesToMyNodes or the lookup throws.
            foreach (var node in _colaLayout.nodes().OfType<GraphNode>())
            {
                var diagramNodeId = _colaNodesToMyNodes[node];
                // The engine holds node centers, so the rect is rebuilt from center and size:
                // center (100,50) with size 40x20 spans x 80..120 and y 40..60.
                var rect = LayoutRectToDiagramRect(Rect2D.CreateFromCenterAndSize((Point2D)(node.x, node.y), (Size2D)(node.width, node.height)));
                nodeIdsToNodesMap.Add(diagramNodeId, rect);
            }

            return new LayoutInfo(_versionTag, nodeIdsToNodesMap);
        }

        private void OnLayoutUpdated()
        {
            _layoutInfoCreatedCallback?.Invoke(GetLayoutInfo());
        }

        private void ConfigureColaLayout(long versionTag,
                IDictionary<DiagramNodeId, LayoutNode> nodeIdsToNodesMap,
                IDictionary<DiagramConnectorId, LayoutEdge> edgeIdsToEdgesMap,
                bool avoidOverlaps)
        {
            _versionTag = versionTag;

            // New dictionaries keep nodes from a previous Restart from lingering.
            _myNodesToColaNodes = new Dictionary<DiagramNodeId, GraphNode>();
            _colaNodesToMyNodes = new Dictionary<GraphNode, DiagramNodeId>();

            var colaNodes = new List<InputNode>();
            // j serves as both index and id and equals the node's position in colaNodes;
            // constraints refer to nodes by this index.
            var j = 0;

            foreach (var node in nodeIdsToNodesMap.Values)
            {
                var rect = DiagramRectToLayoutRect(node.Rect);

                // Engine nodes take the rect center, not its left-top corner: left-top (10,20)
                // with size 40x30 becomes (30,35).
                var colaNode = new GraphNode(rect.Center.X, rect.Center.Y, rect.Width, rect.Height)
                {
                    index = j,
                    id = j,
                    isfixed = node.LayoutMode != DiagramShapeLayoutMode.Automatic
                };

                colaNodes.Add(colaNode);
                _myNodesToColaNodes.Add(node.Id, colaNode);
                _colaNodesToMyNodes.Add(colaNode, node.Id);
                j++;
            }

            // Every edge's Source and Target must be among the given nodes, otherwise the lookup
            // throws; each edge gets its own new link object.
            _colaLinksToMyEdges =
                (from edge in edgeIdsToEdgesMap.Values
                 let sourceNode = nodeIdsToNodesMap[edge.Source]
                 let targetNode = nodeIdsToNodesMap[edge.Target]
                 let colaLink = new Link<OneOf<INode, int>>(
                     OneOf<INode, int>.FromT0(_myNodesToColaNodes[sourceNode.Id]),
                     OneOf<INode, int>.FromT0(_myNodesToColaNodes[targetNode.Id]))
                 select new { colaLink, edge }).ToDictionary(
                 i => i.colaLink,
                 i => i.edge);

            // Constraints are generated only after _myNodesToColaNodes is filled, because the
            // constraint builders read node indices from it.
            _colaLayout.nodes(colaNodes)
                .groups(new List<Group>())
                .links(_colaLinksToMyEdges.Keys.ToList())
                .avoidOverlaps(avoidOverlaps)
                .constraints(GenerateHierarchyConstraints(nodeIdsToNodesMap, edgeIdsToEdgesMap, InheritanceDistance, OverlapGap))
                .linkDistance(CustomLinkDistance)
                .avoidOverlapGap(OverlapGap)
                .convergenceThreshold(_convergenceThreshold);
        }

        /// <summary>
        /// Returns the rect unchanged; diagram and layout rects share one coordinate space here.
        /// </summary>
        private static Rect2D DiagramRectToLayoutRect(Rect2D rect)
        {
            return rect;
        }

        private static Rect2D LayoutRectToDiagramRect(Rect2D rect)
        {
            return rect;
        }

        /// <summary>
        /// Computes each link's length for the engine; an endpoint given as an int instead of a
        /// node throws.
        /// </summary>
        private double CustomLinkDistance(Link<OneOf<INode, int>> link)
        {
            if (!link.source.IsT0 || !link.target.IsT0)
                throw new Exception("Link with INode source and target expected.");

            // Hierarchy links get LinkDistance as is. Other links add it to both radii: nodes
            // 80x40 and 60x100 have radii 40 and 50, so with 60 the length is 150.
            return _hierarchyConnectorTypes.Contains(_colaLinksToMyEdges[link].ConnectorType)
                ? LinkDistance
                : CalculateAssociationLinkDistance(link.source.AsT0, link.target.AsT0, LinkDistance);
        }

        private static double CalculateAssociationLinkDistance(InputNode source, InputNode target, double gap)
        {
            return GetRadius(source) + GetRadius(target) + gap;
        }

        /// <summary>
        /// Half of the larger side, so a 80x40 node has radius 40.
        /// </summary>
        private static double GetRadius(InputNode node)
        {
            return Math.Max(node.height / 2.0, node.width / 2.0);
        }

        /// <summary>
        /// QuickGraph's ConnectedComponents fills a component number per diagram node; nodes
        /// sharing a number become one Group of their engine nodes with zero padding.
        /// </summary>
        private static List<Group> CreateGroupsForConnectedComponents(IDictionary<DiagramNodeId, LayoutNode> nodeIdsToNodesMap,
            IDictionary<DiagramConnectorId, LayoutEdge> edgeIdsToEdgesMap,
            IDictionary<DiagramNodeId, GraphNode> myNodesToColaNodes)
        {
            var undirectedGraph = new UndirectedGraph<DiagramNodeId, LayoutEdge>();
            undirectedGraph.AddVertexRange(nodeIdsToNodesMap.Keys);
            undirectedGraph.AddEdgeRange(edgeIdsToEdgesMap.Values);
            var nodeComponentMap = new Dictionary<DiagramNodeId, int>();
            undirectedGraph.ConnectedComponents(nodeComponentMap);

            return nodeComponentMap.GroupBy(i => i.Value)
                .Select(i => new Group { leaves = i.Select(nodeId => myNodesToColaNodes[nodeId.Key]).ToList(), padding = 0 })
                .ToList();
        }

        /// <summary>
        /// The existing links and groups stay; only node data, the version tag and the constraints
        /// change.
        /// </summary>
        private void UpdateColaLayout(long versionTag,
            IDictionary<DiagramNodeId, LayoutNode> nodeIdsToNodesMap,
            IDictionary<DiagramConnectorId, LayoutEdge> edgeIdsToEdgesMap)
        {
            _versionTag = versionTag;

            UpdateNodeRects(nodeIdsToNodesMap.Values);

            // The new constraint list replaces the previous one as a whole.
            _colaLayout.constraints(GenerateHierarchyConstraints(nodeIdsToNodesMap, edgeIdsToEdgesMap, InheritanceDistance, OverlapGap));
        }

        private void UpdateNodeRects(IEnumerable<LayoutNode> diagramNodes)
        {
            foreach (var diagramNode in diagramNodes)
            {
                var colaNode = _myNodesToColaNodes[diagramNode.Id];
                var rect = DiagramRectToLayoutRect(diagramNode.Rect);
                colaNode.x = rect.Center.X;
                colaNode.y = rect.Center.Y;
                colaNode.width = rect.Width;
                colaNode.height = rect.Height;

                colaNode.isfixed = diagramNode.LayoutMode != DiagramShapeLayoutMode.Automatic;
                // Fixed nodes also copy the new center into px and py; automatic nodes keep their
                // current px and py.
                if (colaNode.isfixed)
                {
                    colaNode.px = colaNode.x;
                    colaNode.py = colaNode.y;
                }
            }
        }

        private List<Constraint> GenerateHierarchyConstraints(
            IDictionary<DiagramNodeId, LayoutNode> nodeIdsToNodesMap,
            IDictionary<DiagramConnectorId, LayoutEdge> edgeIdsToEdgesMap,
            double descendantGap, double siblingGap)
        {
            // Constraints from all hierarchy connector types are concatenated into one list.
            return _hierarchyConnectorTypes
                .SelectMany(i => GenerateHierarchyConstraints(nodeIdsToNodesMap, edgeIdsToEdgesMap, i, descendantGap, siblingGap))
                .ToList();
        }

        private IEnumerable<Constraint> GenerateHierarchyConstraints(
            IDictionary<DiagramNodeId, LayoutNode> nodeIdsToNodesMap,
            IDictionary<DiagramConnectorId, LayoutEdge> edgeIdsToEdgesMap,
            string hierarchyStereotype, double descendantGap, double siblingGap)
        {
            // Materialized once because the pairs are enumerated by several queries below.
            var parentChildPairs = GetParentChildPairs(nodeIdsToNodesMap, edgeIdsToEdgesMap, hierarchyStereotype).ToList();

            // A pair where both parent and child are fixed produces no vertical constraint.
            var autoArrangedParentChildPairs = GetAutoArrangedParentChildPairs(parentChildPairs);
            foreach (var constraint in CreateParentChildConstraints(autoArrangedParentChildPairs, descendantGap))
                yield return constraint;

            // Every parent, fixed or not, gets sibling constraints, but only among its automatic
            // children.
            foreach (var parentNode in GetParentNodes(parentChildPairs))
            {
                var siblingNodePairs = GetSiblingNodePairs(GetAutoArrangedChildren(parentChildPairs, parentNode));
                foreach (var constraint in CreateSiblingConstraints(siblingNodePairs, siblingGap))
                    yield return constraint;
            }
        }

        /// <summary>
        /// An edge's Source is taken as the parent and its Target as the child.
        /// </summary>
        private static IEnumerable<(LayoutNode parent, LayoutNode child)> GetParentChildPairs(
            IDictionary<DiagramNodeId, LayoutNode> nodeIdsToNodesMap, IDictionary<DiagramConnectorId, LayoutEdge> edgeIdsToEdgesMap, string hierarchyStereotype)
        {
            return from layoutEdge in edgeIdsToEdgesMap.Values.Where(layoutEdge => layoutEdge.ConnectorType == hierarchyStereotype)
                   let parentNode = nodeIdsToNodesMap[layoutEdge.Source]
                   let childNode = nodeIdsToNodesMap[layoutEdge.Target]
                   select (parent: parentNode, child: childNode);
        }

        private static IEnumerable<(LayoutNode parent, LayoutNode child)> GetAutoArrangedParentChildPairs(
            IEnumerable<(LayoutNode parent, LayoutNode child)> parentChildPairs)
        {
            return parentChildPairs.Where(i => i.parent.LayoutMode == DiagramShapeLayoutMode.Automatic || i.child.LayoutMode == DiagramShapeLayoutMode.Automatic);
        }

        private static IEnumerable<LayoutNode> GetParentNodes(IEnumerable<(LayoutNode parent, LayoutNode child)> parentChildPairs)
        {
            // Distinct keeps a parent with several children from being processed more than once.
            return parentChildPairs.Select(i => i.parent).Distinct();
        }

        private static IEnumerable<LayoutNode> GetAutoArrangedChildren(IEnumerable<(LayoutNode parent, LayoutNode child)> parentChildPairs, LayoutNode parent)
        {
            return parentChildPairs
                .Where(i => i.parent == parent && i.child.LayoutMode == DiagramShapeLayoutMode.Automatic)
                .Select(i => i.child);
        }

        private IEnumerable<Constraint> CreateParentChildConstraints(
            IEnumerable<(LayoutNode parent, LayoutNode child)> parentChildPairs, double descendantGap)
        {
            // centerDistance is the y separation set between parent and child centers: heights 40
            // and 60 with gap 60 give 20 + 30 + 60 = 110.
            return from item in parentChildPairs
                   let parent = item.parent
                   let child = item.child
                   let centerDistance = parent.Rect.Height / 2 + child.Rect.Height / 2 + descendantGap
                   let parentIndex = _myNodesToColaNodes[parent.Id].index
                   let childIndex = _myNodesToColaNodes[child.Id].index
                   select new Constraint("y", parentIndex, childIndex, centerDistance);
        }

        private IEnumerable<Constraint> CreateSiblingConstraints(
            IEnumerable<(LayoutNode left, LayoutNode right)> siblingNodePairs, double siblingGap)
        {
            // Same rule along x for neighbouring siblings: widths 100 and 80 with gap 30 give 50 +
            // 40 + 30 = 120.
            return from nodePair in siblingNodePairs
                   let left = nodePair.left
                   let right = nodePair.right
                   let centerDistance = left.Rect.Width / 2 + right.Rect.Width / 2 + siblingGap
                   let leftIndex = _myNodesToColaNodes[left.Id].index
                   let rightIndex = _myNodesToColaNodes[right.Id].index
                   select new Constraint("x", leftIndex, rightIndex, centerDistance);
        }

        private static IEnumerable<(LayoutNode left, LayoutNode right)> GetSiblingNodePairs(IEnumerable<LayoutNode> nodes)
        {
            // Sorting by Name, then by Id, gives a repeatable left-to-right order. Only
            // consecutive nodes are paired, so n children give n-1 pairs and zero or one child
            // gives none.
            var orderedNodes = nodes.OrderBy(i => i.Name).ThenBy(i => (int)i.Id).ToList();
            for (var i = 0; i < orderedNodes.Count - 1; i++)
            {
                yield return (orderedNodes[i], orderedNodes[i + 1]);
            }
        }
    }
}
