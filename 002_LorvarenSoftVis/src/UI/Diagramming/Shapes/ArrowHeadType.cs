using Lorvaren.SoftVis.UI.Diagramming.Shapes;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Lists the different types of arrow heads.
    /// </summary>
    public enum ArrowHeadType
    {
        /// <summary>
        /// None is listed last, so the default value is Simple, not None.
        /// </summary>
        Simple,
        Hollow,
        Solid,
        None
    }
}
