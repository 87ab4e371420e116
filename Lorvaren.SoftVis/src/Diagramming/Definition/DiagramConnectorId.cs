using System;
using System.Globalization;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Identifies a connector within a diagram. The shape id generator hands out sequential values, so
    /// ids compare by their number and the highest one tells where the sequence continues.
    /// </summary>
    public readonly record struct DiagramConnectorId(long Value) : IComparable<DiagramConnectorId>
    {
        public int CompareTo(DiagramConnectorId other) => Value.CompareTo(other.Value);

        public static explicit operator long(DiagramConnectorId diagramConnectorId) => diagramConnectorId.Value;

        /// <summary>
        /// Reads back the text written by ToString, as persisted diagram files hold it.
        /// </summary>
        public static DiagramConnectorId Parse(string text) => new DiagramConnectorId(long.Parse(text, CultureInfo.InvariantCulture));

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }
}
