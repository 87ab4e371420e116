namespace Lorvaren.SoftVis.UI
{
    /// <summary>
    /// How a connector is drawn: its arrow head, its line and an optional caption such as "&lt;&lt;contains&gt;&gt;".
    /// </summary>
    public sealed record ConnectorAppearance(ArrowHeadType ArrowHeadType, LineType LineType, string Caption = null)
    {
        public ConnectorAppearance With(string caption = null) => this with { Caption = caption };
    }
}
