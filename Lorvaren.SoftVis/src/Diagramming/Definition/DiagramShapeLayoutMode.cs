using System;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Specifies how a diagram shape is positioned.
    /// </summary>
    [Flags]
    public enum DiagramShapeLayoutMode
    {
        /// <summary>
        /// Flags enum: Automatic is the absence of both other flags, and Pinned and Dragged can
        /// combine.
        /// </summary>
        Automatic = 0,
        Pinned = 1,
        Dragged = 2
    }
}
