namespace Lorvaren.SoftVis.VisualStudioIntegration.UI
{
    /// <summary>
    /// Label text split into two columns, plus a tooltip shown on hover. A label that can be hidden
    /// only repeats what the connector already shows.
    /// </summary>
    public sealed record ConnectorEndLabel(string TextColumn1, string TextColumn2, string Tooltip, bool CanBeHidden = false);
}
