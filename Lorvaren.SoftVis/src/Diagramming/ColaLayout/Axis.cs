/*
 * Names the two coordinate axes, X and Y, as an enum.
 */
namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    public enum Axis
    {
        X,
        Y
    }
}
