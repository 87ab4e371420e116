/*
 * Supplies fixed sizes, margins and stereotype answers for diagrams that have no feature provider
 * of their own; DiagramState falls back to the shared Instance when it is given none. Only the
 * type hierarchy check and the random position nudge do any work; every other member returns a
 * constant whatever its argument.
 */
using System;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling;
using Lorvaren.Util;
using Lorvaren.Util.Collections;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// The features of a plain diagram: no group or dependent nodes, no transitive connectors;
    /// inheritance and implementation connectors form the type hierarchy.
    /// </summary>
    public sealed class DefaultDiagramFeatureProvider : IDiagramFeatureProvider
    {
        /// <summary>
        /// Half the side of the square that RandomizePosition scatters into: offsets fall within
        /// plus or minus 30 on each axis.
        /// </summary>
        private const double RandomizationRadius = 30;

        public static readonly DefaultDiagramFeatureProvider Instance = new DefaultDiagramFeatureProvider();

        /// <summary>
        /// One generator is shared by every caller of the singleton, and System.Random is not
        /// thread-safe, so RandomizePosition locks on it.
        /// </summary>
        private readonly Random _random = new Random();

        public Margin ChildrenAreaBorder { get; } = new Margin(4);
        public double NonGroupChildrenAreaPadding => 2;
        public double GroupChildrenAreaPadding => 10;
        public Size2D GroupNodeChildrenAreaMinSize { get; } = new Size2D(100, 50);

        public Size2D GetHeaderMinSize(string nodeStereotype) => new Size2D(60, 24);
        public Margin GetHeaderPadding(string nodeStereotype) => new Margin(4);
        public Size2D GetNodePreferredMaxSize(string nodeStereotype) => new Size2D(300, 200);

        public bool IsGroupNode(string nodeStereotype) => false;
        public bool IsDependentNode(string nodeStereotype) => false;

        /// <summary>
        /// Only these two stereotypes count; any other connector stereotype answers false.
        /// </summary>
        public bool IsTypeHierarchyConnector(string connectorStereotype)
            => connectorStereotype.In(RelationshipStereotypes.Inheritance, RelationshipStereotypes.Implementation);

        public bool IsDownwardPointingConnector(string connectorStereotype) => false;
        public bool IsTransitiveConnector(string connectorStereotype) => false;
        public Maybe<string> TryGetConnectorTransitivityPartitionKey(string connectorStereotype) => Maybe<string>.Nothing;

        /// <summary>
        /// Moves the point by a random offset of at most RandomizationRadius along each axis.
        /// </summary>
        public Point2D RandomizePosition(Point2D point, string nodeStereotype = null)
        {
            lock (_random)
            {
                // NextDouble lies in [0, 1), so times 2 minus 1 maps it to [-1, 1); for example
                // 0.75 gives 0.5, and 0.5 times 30 moves X by 15.
                return new Point2D(
                    point.X + (_random.NextDouble() * 2 - 1) * RandomizationRadius,
                    point.Y + (_random.NextDouble() * 2 - 1) * RandomizationRadius);
            }
        }
    }
}
