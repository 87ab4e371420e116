using System;

namespace Lorvaren.SoftVis.Diagramming.ColaLayout
{
    /// <summary>
    /// Determines what layouting behavior the corresponding diagram shape wants.
    /// </summary>
    [Flags]
    public enum DiagramShapeLayoutMode
    {
        /// <summary>
        /// The shape moves under its own controll (layouting provides forces).
        /// </summary>
        Automatic = 0,

        /// <summary>
        /// The shape is pinned down, cannot move, layouting cannot exert forces on it.
        /// </summary>
        Pinned = 1,

        /// <summary>
        /// The shape has been dragged by the user and cannot move under layouting control but layouting will exert forces on it to help it reach a stable configuration.
        /// </summary>
        Dragged = 2
    }
}
