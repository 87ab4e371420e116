namespace Lorvaren.SoftVis.Diagramming.ColaLayout
{
    /// <summary>
    /// Names one of the two coordinate axes the layout works along.
    /// </summary>
    public enum Axis
    {
        X,
        Y
    }
}
