/*
 * Describes a connector for one relationship: a connector id plus an optional collection of labels
 * for the target end. It is immutable, with each With method building a new instance, and its
 * equality covers the id and the labels item by item.
 */
using System;
using System.Collections.Generic;
using Lorvaren.Util;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    public sealed class SingleRoslynRelationshipDescriptor : IRoslynDiagramConnectorDescriptor, IEquatable<SingleRoslynRelationshipDescriptor>
    {
        public RoslynConnectorId RoslynConnectorId { get; }

        public IReadOnlyCollection<ConnectorEndLabel> TargetLabels { get; }

        /// <summary>
        /// targetLabels defaults to null and is stored as given; GetHashCode counts a null
        /// collection as 0.
        /// </summary>
        public SingleRoslynRelationshipDescriptor(RoslynConnectorId roslynConnectorId, IReadOnlyCollection<ConnectorEndLabel> targetLabels = null)
        {
            RoslynConnectorId = roslynConnectorId;
            TargetLabels = targetLabels;
        }

        /// <summary>
        /// Always allocates a new instance, even when the id is unchanged.
        /// </summary>
        public SingleRoslynRelationshipDescriptor WithRoslynConnectorId(RoslynConnectorId newRoslynConnectorId) =>
            new SingleRoslynRelationshipDescriptor(newRoslynConnectorId, TargetLabels);

        public SingleRoslynRelationshipDescriptor WithTargetLabels(IReadOnlyCollection<ConnectorEndLabel> newTargetLabels) =>
            new SingleRoslynRelationshipDescriptor(RoslynConnectorId, newTargetLabels);

        /// <summary>
        /// A null argument is unequal and the same reference is equal; otherwise both the connector
        /// id and the label collections must match item by item.
        /// </summary>
        public bool Equals(SingleRoslynRelationshipDescriptor other) =>
            other is not null &&
            (ReferenceEquals(this, other) ||
                RoslynConnectorId.Equals(other.RoslynConnectorId) &&
                TargetLabels.EqualsByItems(other.TargetLabels));

        public override bool Equals(object obj) => ReferenceEquals(this, obj) || obj is SingleRoslynRelationshipDescriptor o && Equals(o);

        public override int GetHashCode() =>
            RoslynConnectorId.GetHashCode() * 397 ^
            (TargetLabels != null ? TargetLabels.GetHashCodeOfItems() : 0);

        public static bool operator ==(SingleRoslynRelationshipDescriptor left, SingleRoslynRelationshipDescriptor right) =>
            Equals(left, right);

        public static bool operator !=(SingleRoslynRelationshipDescriptor left, SingleRoslynRelationshipDescriptor right) =>
            !Equals(left, right);

        /// <summary>
        /// Shows only the connector id; the labels do not appear.
        /// </summary>
        public override string ToString() => RoslynConnectorId.ToString();
    }
}
