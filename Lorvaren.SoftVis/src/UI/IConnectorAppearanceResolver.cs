namespace Lorvaren.SoftVis.UI
{
    /// <summary>
    /// Tells how a connector of a given type (its stereotype) is drawn.
    /// </summary>
    public interface IConnectorAppearanceResolver
    {
        ConnectorAppearance GetAppearance(string connectorType);
    }
}
