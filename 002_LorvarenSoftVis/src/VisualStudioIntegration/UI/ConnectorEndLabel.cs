namespace Lorvaren.SoftVis.VisualStudioIntegration
{
    /// <summary>
    /// Label text split into two columns, plus a tooltip shown on hover. A label that only repeats what the
    /// diagram already shows can be hidden. It sits in the root namespace because both the diagram and the UI
    /// parts use it.
    /// </summary>
    public sealed record ConnectorEndLabel(string TextColumn1, string TextColumn2, string Tooltip, bool CanBeHidden = false);
}
