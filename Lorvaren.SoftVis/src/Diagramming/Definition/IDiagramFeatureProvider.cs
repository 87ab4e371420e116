using Serilog;
using Lorvaren.Util;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Provides information about user experience features in a graph diagram.
    /// </summary>
    public interface IDiagramFeatureProvider
    {
        /// <summary>
        /// The border is kept between a node's edge and its children area.
        /// </summary>
        Margin ChildrenAreaBorder { get; }
        double NonGroupChildrenAreaPadding { get; }
        double GroupChildrenAreaPadding { get; }
        /// <summary>
        /// Group nodes never shrink their children area below this size.
        /// </summary>
        Size2D GroupNodeChildrenAreaMinSize { get; }

        /// <summary>
        /// Headers are not sized smaller than this, per node stereotype.
        /// </summary>
        Size2D GetHeaderMinSize(string nodeStereotype);

        /// <summary>
        /// Provides the inner padding of the header of a node, depending on its type.
        /// </summary>
        Margin GetHeaderPadding(string nodeStereotype);

        /// <summary>
        /// Provides the max size of a node, depending on it's type.
        /// </summary>
        Size2D GetNodePreferredMaxSize(string nodeStereotype);

        /// <summary>
        /// Group nodes and non-group nodes are arranged by different arrangers.
        /// </summary>
        bool IsGroupNode(string nodeStereotype);
        bool IsDependentNode(string nodeStereotype);

        /// <summary>
        /// The connector queries take a connector stereotype, while the node queries take a node
        /// stereotype.
        /// </summary>
        bool IsTypeHierarchyConnector(string connectorStereotype);
        bool IsDownwardPointingConnector(string connectorStereotype);
        bool IsTransitiveConnector(string connectorStereotype);
        /// <summary>
        /// No value means the stereotype is not partitioned for transitivity.
        /// </summary>
        Maybe<string> TryGetConnectorTransitivityPartitionKey(string connectorStereotype);

        /// <summary>
        /// A null stereotype asks for the default randomization.
        /// </summary>
        Point2D RandomizePosition(Point2D point, string nodeStereotype = null);
    }
}
