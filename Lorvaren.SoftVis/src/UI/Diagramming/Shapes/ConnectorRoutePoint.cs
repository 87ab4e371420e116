/*
 * Flags a connector's start point, end point, both combined, or None.
 */
using System;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    [Flags]
    public enum ConnectorRoutePoint
    {
        None = 0,
        StartPoint = 1 << 0,
        EndPoint = 1 << 1
    }
}
