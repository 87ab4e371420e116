/*
 * Lists which kinds of edges may join which kinds of nodes in a model built from C# or VB code,
 * and hands that list to the graph-constraint base class. The table is static, and the constructor
 * wraps it in a GraphConstraintSet for the base.
 */
using System.Collections.Generic;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.SoftVis.Graphs.TypeConstrained.Implementation;
using Lorvaren.SoftVis.Modeling.Implementation;
using JetBrains.Annotations;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Defines the constraints of valid models based on C#/VB.
    /// </summary>
    [UsedImplicitly]
    public sealed class RoslynModelConstraintProvider : GraphConstraintBasedModelConstraintProvider
    {
        /// <summary>
        /// Each entry gives an edge kind, then the allowed source node kinds, then the allowed
        /// target node kinds, as one string or an array. A kind such as Containment has several
        /// entries, one per group of sources. For example, no entry here allows Containment from
        /// Interface to Field. GenericConstruction and GenericTypeArgument only pair nodes of the
        /// same kind.
        /// </summary>
        private static readonly IEnumerable<EdgeConstraint> EdgeConstraints = new[]
        {
            new EdgeConstraint("AssemblyReference", "Assembly", "Assembly"),

            new EdgeConstraint("Containment", new[] { "Assembly", "Namespace" }, new[] { "Namespace", "Class", "Struct", "Interface", "Enum", "Delegate" }),
            new EdgeConstraint("Containment", new[] { "Class", "Struct" }, new[] { "Class", "Struct", "Interface", "Enum", "Delegate", "Property", "Method", "Event", "Field", "Constant" }),
            new EdgeConstraint("Containment", "Interface", new[] { "Property", "Method", "Event" }),
            new EdgeConstraint("Containment", "Enum", "Constant"),

            new EdgeConstraint("Association", new[] { "Class", "Interface", "Struct" }, new[] { "Class", "Interface", "Struct", "Enum", "Delegate" }),
            new EdgeConstraint("Implementation", new[] { "Class", "Struct" }, "Interface"),
            new EdgeConstraint("Inheritance", "Class", "Class"),
            new EdgeConstraint("Inheritance", "Interface", "Interface"),

            new EdgeConstraint("GenericConstruction", "Class", "Class"),
            new EdgeConstraint("GenericConstruction", "Interface", "Interface"),
            new EdgeConstraint("GenericConstruction", "Struct", "Struct"),
            new EdgeConstraint("GenericConstruction", "Delegate", "Delegate"),

            new EdgeConstraint("GenericTypeArgument", "Class", "Class"),
            new EdgeConstraint("GenericTypeArgument", "Interface", "Interface"),
            new EdgeConstraint("GenericTypeArgument", "Struct", "Struct"),
            new EdgeConstraint("GenericTypeArgument", "Delegate", "Delegate"),
        };

        /// <summary>
        /// Static field initializers run before the first instance is built, so the table is filled
        /// before this call. Every instance shares that one table.
        /// </summary>
        public RoslynModelConstraintProvider()
            : base(new GraphConstraintSet(EdgeConstraints))
        {
        }
    }
}
