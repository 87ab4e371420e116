namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The reason why a diagram node was changed.
    /// </summary>
    public enum DiagramNodeChangeReason
    {
        /// <summary>
        /// Lets handlers tell user edits apart from changes made by layout, sizing or the model.
        /// </summary>
        UserInput = 0,
        AutomaticLayout = 1,
        DependentChildNodeLayout = 2,
        AutomaticSizing = 3,
        ModelChange = 4
    }
}
