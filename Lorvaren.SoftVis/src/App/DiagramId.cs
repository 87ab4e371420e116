/*
 * A Guid-backed diagram identifier; Create makes a new random one, and ToString prints the Guid.
 */
using System;

namespace Lorvaren.SoftVis.App
{
    public readonly record struct DiagramId(Guid Value)
    {
        public static DiagramId Create() => new DiagramId(Guid.NewGuid());

        public override string ToString() => Value.ToString();
    }
}
