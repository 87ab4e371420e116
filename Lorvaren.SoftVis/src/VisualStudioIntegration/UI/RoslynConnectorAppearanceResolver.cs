/*
 * Supplies the base dictionary resolver with a fixed map from connector type names to the
 * Roslyn-specific appearances. A connector's type string then selects its line, arrowhead and
 * caption.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.UI
{
    using System.Collections.Generic;
    using SoftVis.UI;
    using SoftVis.UI.Implementation;

    /// <summary>
    /// Provides a mapping between generic and Roslyn-specific connector types.
    /// </summary>
    public sealed class RoslynConnectorAppearanceResolver : DictionaryBasedConnectorAppearanceResolver
    {
        /// <summary>
        /// Keys are the connector type names looked up at resolution time; "Inheritance" maps to
        /// the Generalization appearance. The map is static and shared by every resolver instance.
        /// </summary>
        private static readonly Dictionary<string, ConnectorAppearance> ConnectorTypeToConnectorAppearanceMap =
            new Dictionary<string, ConnectorAppearance>
            {
                {"Containment", RoslynConnectorAppearances.Containment},
                {"Inheritance", RoslynConnectorAppearances.Generalization},
                {"Implementation", RoslynConnectorAppearances.Implementation},
                {"Association", RoslynConnectorAppearances.Association},
                {"GenericConstruction", RoslynConnectorAppearances.GenericConstruction},
                {"GenericTypeArgument", RoslynConnectorAppearances.GenericTypeArgument},
                {"AssemblyReference", RoslynConnectorAppearances.AssemblyReference},
            };

        public RoslynConnectorAppearanceResolver()
            : base(ConnectorTypeToConnectorAppearanceMap)
        {
        }
    }
}
