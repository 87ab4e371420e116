using System;
using System.Globalization;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Identifies a node within a diagram. The shape id generator hands out sequential values, so
    /// ids compare by their number and the highest one tells where the sequence continues.
    /// </summary>
    public readonly record struct DiagramNodeId(long Value) : IComparable<DiagramNodeId>
    {
        public int CompareTo(DiagramNodeId other) => Value.CompareTo(other.Value);

        public static explicit operator long(DiagramNodeId diagramNodeId) => diagramNodeId.Value;

        /// <summary>
        /// Reads back the text written by ToString, as persisted diagram files hold it.
        /// </summary>
        public static DiagramNodeId Parse(string text) => new DiagramNodeId(long.Parse(text, CultureInfo.InvariantCulture));

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }
}
