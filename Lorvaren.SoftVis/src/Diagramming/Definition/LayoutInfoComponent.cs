using System;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Specifies which components of the layout information are to be considered in a layout operation.
    /// </summary>
    [Flags]
    public enum LayoutInfoComponent
    {
        /// <summary>
        /// The node's top-left position.
        /// </summary>
        NodePosition = 1,

        /// <summary>
        /// The size of group nodes.
        /// </summary>
        GroupSize = 2,

        /// <summary>
        /// The node's top-left position and the size of group nodes.
        /// </summary>
        NodePositionAndGroupSize = 3
    }
}
