namespace Lorvaren.SoftVis.VisualStudioIntegration.UI
{
    /// <summary>
    /// Label text split into two columns, plus a tooltip shown on hover.
    /// </summary>
    public sealed record ConnectorEndLabel(string TextColumn1, string TextColumn2, string Tooltip);
}
