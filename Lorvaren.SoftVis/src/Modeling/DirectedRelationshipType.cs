using Lorvaren.SoftVis.Graphs;

namespace Lorvaren.SoftVis
{
    /// <summary>
    /// A relationship stereotype seen from one of its ends: Out follows the relationships whose source is that end,
    /// In those whose target is that end.
    /// </summary>
    public readonly record struct DirectedRelationshipType(string Stereotype, EdgeDirection Direction)
    {
        /// <summary>
        /// Also serves as an identifier, e.g. "Inheritance.Out".
        /// </summary>
        public override string ToString() => $"{Stereotype}.{Direction}";
    }
}
