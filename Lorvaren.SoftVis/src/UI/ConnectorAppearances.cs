namespace Lorvaren.SoftVis.UI
{
    /// <summary>
    /// Appearances shared by every kind of diagram.
    /// </summary>
    public static class ConnectorAppearances
    {
        /// <summary>
        /// UML dependency: a simple arrow head on a dashed line.
        /// </summary>
        public static readonly ConnectorAppearance Dependency = new ConnectorAppearance(ArrowHeadType.Simple, LineType.LargeDashed);
    }
}
