/*
 * Defines the connector styles for Roslyn relations. Generalization and implementation share a
 * hollow arrowhead and differ only by solid versus dotted line. Association uses a simple
 * arrowhead on a solid line, and the remaining four start from the shared Dependency appearance
 * with a stereotype caption.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.UI
{
    using SoftVis.UI;
    using static SoftVis.UI.ArrowHeadType;
    using static SoftVis.UI.ConnectorAppearances;
    using static SoftVis.UI.LineType;

    /// <summary>
    /// Contains predefined appearances for each connector.
    /// </summary>
    /// <remarks>
    /// We need different line and arrowhead types than the predefined ones.
    /// http://www.agilemodeling.com/images/essays/umlDiagrams/classDiagram.jpg
    /// </remarks>
    internal static class RoslynConnectorAppearances
    {
        /// <summary>
        /// These four differ from one another only by their caption text.
        /// </summary>
        public static readonly ConnectorAppearance Containment = Dependency.With(caption: "<<contains>>");
        public static readonly ConnectorAppearance Generalization = new ConnectorAppearance(Hollow, LineType.Solid);
        public static readonly ConnectorAppearance Implementation = new ConnectorAppearance(Hollow, Dotted);
        public static readonly ConnectorAppearance Association = new ConnectorAppearance(Simple, LineType.Solid);
        public static readonly ConnectorAppearance GenericConstruction = Dependency.With(caption: "<<typeDefinition>>");
        public static readonly ConnectorAppearance GenericTypeArgument = Dependency.With(caption: "<<typeArgument>>");
        public static readonly ConnectorAppearance AssemblyReference = Dependency.With(caption: "<<references>>");
    }
}
