using System;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Lists the different styles of arrow heads.
    /// </summary>
    [Flags]
    public enum ArrowParts
    {
        /// <summary>
        /// This is a flags enum: HeadAndShaft equals 3, and no member has the value zero.
        /// </summary>
        Head = 1 << 0,
        Shaft = 1 << 1,
        HeadAndShaft = Head | Shaft
    }
}
