/*
 * Lists three constraint kinds: none, hierarchy and downward-pointing.
 */
namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    public enum ConstraintType
    {
        None,
        Hierarchy,
        DownwardPointing
    }
}
