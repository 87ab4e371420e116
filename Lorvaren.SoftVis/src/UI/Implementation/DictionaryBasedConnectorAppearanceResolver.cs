using System.Collections.Generic;

namespace Lorvaren.SoftVis.UI.Implementation
{
    /// <summary>
    /// Looks the appearance up by connector type; a type that is not in the map is drawn as a dependency.
    /// </summary>
    public class DictionaryBasedConnectorAppearanceResolver : IConnectorAppearanceResolver
    {
        private readonly Dictionary<string, ConnectorAppearance> _connectorTypeToConnectorAppearanceMap;

        public DictionaryBasedConnectorAppearanceResolver(Dictionary<string, ConnectorAppearance> connectorTypeToConnectorAppearanceMap)
        {
            _connectorTypeToConnectorAppearanceMap = connectorTypeToConnectorAppearanceMap;
        }

        public ConnectorAppearance GetAppearance(string connectorType)
        {
            return connectorType != null && _connectorTypeToConnectorAppearanceMap.TryGetValue(connectorType, out var connectorAppearance)
                ? connectorAppearance
                : ConnectorAppearances.Dependency;
        }
    }
}
