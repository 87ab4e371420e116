/*
 * Copies a diagram connector for the layout driver, starting with its layout endpoints equal to
 * the original ones. Length is recomputed from the constraint type and the layout endpoints'
 * NodeTotalSize whenever a constraint is set or cleared. Changing LayoutSource, LayoutTarget or
 * their sizes does not recompute it, so the caller must call UpdateLength afterwards.
 */
using System.Collections.Generic;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// The layout driver's own copy of a diagram connector. Its layout endpoints are the original ones, or their nearest
    /// ancestors in layout when an original endpoint is not in layout.
    /// </summary>
    public sealed class LayoutDriverConnector
    {
        private readonly ILayoutDriverConnectorParameterProvider _parameterProvider;

        public DiagramConnectorId Id { get; }
        public string Stereotype { get; }
        public LayoutDriverNode OriginalSource { get; }
        public LayoutDriverNode OriginalTarget { get; }
        /// <summary>
        /// Setting either layout endpoint leaves Length stale until UpdateLength is called.
        /// </summary>
        public LayoutDriverNode LayoutSource { get; set; }
        public LayoutDriverNode LayoutTarget { get; set; }

        /// <summary>
        /// The link length, computed by UpdateLength from the constraint type and the layout endpoints' sizes.
        /// </summary>
        public double Length { get; private set; }
        public ConstraintType ConstraintType { get; private set; }
        /// <summary>
        /// Null until SetConstraint is called, and again after ClearConstraint.
        /// </summary>
        public ConstraintId? ConstraintId { get; private set; }

        private LayoutDriverConnector(ILayoutDriverConnectorParameterProvider parameterProvider, IDiagramConnector connector,
            LayoutDriverNode source, LayoutDriverNode target)
        {
            _parameterProvider = parameterProvider;
            Id = connector.Id;
            Stereotype = connector.Stereotype;
            OriginalSource = LayoutSource = source;
            OriginalTarget = LayoutTarget = target;
            UpdateLength();
        }

        public void UpdateLength()
        {
            // With LayoutDriverConnectorParameterProvider and no constraint, sizes 100x40 and
            // 60x60 with linkDistance 20 give 50 + 30 + 20 = 100.
            Length = _parameterProvider.GetLinkLength(ConstraintType, LayoutSource.NodeTotalSize, LayoutTarget.NodeTotalSize);
        }

        public void SetConstraint(ConstraintType constraintType, ConstraintId constraintId)
        {
            ConstraintType = constraintType;
            ConstraintId = constraintId;
            // Recomputed because a constraint switches the provider to the height-based distance.
            UpdateLength();
        }

        public void ClearConstraint()
        {
            ConstraintType = ConstraintType.None;
            ConstraintId = null;
            UpdateLength();
        }

        /// <summary>
        /// Both endpoint ids must already be in the map, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static LayoutDriverConnector Create(ILayoutDriverConnectorParameterProvider parameterProvider,
            Dictionary<DiagramNodeId, LayoutDriverNode> diagramNodeIdToLayoutDriverNodeMap, IDiagramConnector connector)
            => new LayoutDriverConnector(parameterProvider, connector,
                diagramNodeIdToLayoutDriverNodeMap[connector.SourceId],
                diagramNodeIdToLayoutDriverNodeMap[connector.TargetId]);

        /// <summary>
        /// Shows the original endpoints, not the layout ones.
        /// </summary>
        public override string ToString() => $"{OriginalSource}--{Stereotype}-->{OriginalTarget}({Id})";
    }
}
