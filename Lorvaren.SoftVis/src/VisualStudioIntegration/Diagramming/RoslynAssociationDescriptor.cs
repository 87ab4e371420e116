/*
 * Describes a diagram connector for an association: one connector id plus a map from relationship
 * symbol ids to the labels shown at the target end. Instances are immutable, so the With and
 * Without methods return new descriptors built on an updated immutable map. TargetLabels reads the
 * map's values back in display order. Equality and hashing cover both the id and the map contents,
 * so separately built descriptors with the same entries compare equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lorvaren.Util;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using MoreLinq;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    public sealed class RoslynAssociationDescriptor : IRoslynDiagramConnectorDescriptor, IEquatable<RoslynAssociationDescriptor>
    {
        /// <summary>
        /// Shared comparer passed to the hash computation; it compares pairs by symbol id only.
        /// </summary>
        private static readonly IComparer<KeyValuePair<RoslynSymbolId, ConnectorEndLabel>> ComparerInstance = new Comparer();

        public RoslynConnectorId RoslynConnectorId { get; }

        /// <summary>
        /// A mapping between relationship-symbol-id and target-connector-end-label.
        /// </summary>
        public IImmutableDictionary<RoslynSymbolId, ConnectorEndLabel> RelationshipSymbolIdToConnectorEndLabelMap { get; }

        public RoslynAssociationDescriptor(RoslynConnectorId roslynConnectorId,
            IImmutableDictionary<RoslynSymbolId, ConnectorEndLabel> relationshipSymbolIdToConnectorEndLabelMap)
        {
            RoslynConnectorId = roslynConnectorId;
            RelationshipSymbolIdToConnectorEndLabelMap = relationshipSymbolIdToConnectorEndLabelMap;
        }

        /// <summary>
        /// Returns this same instance when the id compares equal and allocates only when it
        /// differs; the map instance is handed on unchanged, which holds because it is immutable.
        /// </summary>
        public RoslynAssociationDescriptor WithRoslynConnectorId(RoslynConnectorId newRoslynConnectorId) =>
            RoslynConnectorId == newRoslynConnectorId
                ? this
                : new RoslynAssociationDescriptor(newRoslynConnectorId, RelationshipSymbolIdToConnectorEndLabelMap);

        /// <summary>
        /// Builds a new list on every read, keeping the labels, dropping the keys and sorting by
        /// TextColumn2, so the result does not depend on the map's enumeration order.
        /// </summary>
        public IReadOnlyCollection<ConnectorEndLabel> TargetLabels =>
            RelationshipSymbolIdToConnectorEndLabelMap.Select(i => i.Value).OrderBy(i => i.TextColumn2).ToList();

        /// <summary>
        /// SetItem adds the pair or replaces the label already stored for that symbol id, so one
        /// symbol never carries two labels.
        /// </summary>
        public RoslynAssociationDescriptor WithTargetLabel(RoslynSymbolId roslynSymbolId, ConnectorEndLabel connectorEndLabel) =>
            new RoslynAssociationDescriptor(RoslynConnectorId, RelationshipSymbolIdToConnectorEndLabelMap.SetItem(roslynSymbolId, connectorEndLabel));

        public RoslynAssociationDescriptor WithoutTargetLabel(RoslynSymbolId roslynSymbolId) =>
            new RoslynAssociationDescriptor(RoslynConnectorId, RelationshipSymbolIdToConnectorEndLabelMap.Remove(roslynSymbolId));

        public bool Equals(RoslynAssociationDescriptor other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return
                RelationshipSymbolIdToConnectorEndLabelMap.SetEquals(other.RelationshipSymbolIdToConnectorEndLabelMap) &&
                RoslynConnectorId.Equals(other.RoslynConnectorId);
        }

        public override bool Equals(object obj) => ReferenceEquals(this, obj) || obj is RoslynAssociationDescriptor o && Equals(o);

        public override int GetHashCode() =>
            RelationshipSymbolIdToConnectorEndLabelMap.GetHashCodeOfOrderedItems(ComparerInstance) * 397 ^
            RoslynConnectorId.GetHashCode();

        /// <summary>
        /// The static object.Equals treats two nulls as equal and one null as unequal, then
        /// dispatches to Equals(object) above.
        /// </summary>
        public static bool operator ==(RoslynAssociationDescriptor left, RoslynAssociationDescriptor right) => Equals(left, right);
        public static bool operator !=(RoslynAssociationDescriptor left, RoslynAssociationDescriptor right) => !Equals(left, right);

        public override string ToString() => RelationshipSymbolIdToConnectorEndLabelMap.Keys.ToDelimitedString(", ");

        private sealed class Comparer : IComparer<KeyValuePair<RoslynSymbolId, ConnectorEndLabel>>
        {
            public int Compare(KeyValuePair<RoslynSymbolId, ConnectorEndLabel> x, KeyValuePair<RoslynSymbolId, ConnectorEndLabel> y) => 
                x.Key.CompareTo(y.Key);
        }
    }
}
