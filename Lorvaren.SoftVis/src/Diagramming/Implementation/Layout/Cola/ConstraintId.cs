namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// Identifies a layout constraint that the layout driver added to the adapter.
    /// </summary>
    public readonly record struct ConstraintId(long Value);
}
