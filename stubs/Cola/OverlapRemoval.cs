// Stands in for the Cola constraint-layout library (not served), with only the members DiagramColaAdapter calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cola
{
    /// <summary>
    /// Pushes siblings apart, group by group from the innermost out: the siblings of a group are its non-virtual
    /// leaves and its child groups (each moved as a whole, with all nodes inside and its anchor node). A pair that
    /// overlaps, or stands closer than the gap, is separated along the axis of least overlap; the heavier one moves less.
    /// </summary>
    internal static class OverlapRemoval
    {
        private const int Sweeps = 5;
        private const double Tolerance = 1e-9;

        /// <summary>
        /// In this stub, overlapping siblings are pushed apart pair by pair for at most five
        /// sweeps, unlike Cola, which removes overlaps by solving separation constraints with its
        /// VPSC solver.
        /// </summary>
        public static void Run(Group group, double gap, Func<GraphNode, double> mass)
        {
            foreach (var child in group.groups ?? new List<Group>())
            {
                Run(child, gap, mass);
                child.computeGroupBounds();
            }

            var units = (group.leaves ?? new List<GraphNode>()).Where(i => !i.isVirtual).Select(i => Unit.Of(i, mass))
                .Concat((group.groups ?? new List<Group>()).Select(i => Unit.Of(i, mass)))
                .Where(i => i.Nodes.Count > 0 && !i.Box.IsEmpty)
                .ToList();

            for (var sweep = 0; sweep < Sweeps; sweep++)
            {
                var separated = false;
                for (var i = 0; i < units.Count; i++)
                for (var j = i + 1; j < units.Count; j++)
                    separated |= Separate(units[i], units[j], gap);
                if (!separated)
                    break;
            }
        }

        private static bool Separate(Unit a, Unit b, double gap)
        {
            var overlapX = Math.Min(a.Box._x2, b.Box._x2) - Math.Max(a.Box._x1, b.Box._x1) + gap;
            var overlapY = Math.Min(a.Box._y2, b.Box._y2) - Math.Max(a.Box._y1, b.Box._y1) + gap;
            if (overlapX <= Tolerance || overlapY <= Tolerance)
                return false;

            var shareOfA = b.Mass / (a.Mass + b.Mass);
            var shareOfB = 1 - shareOfA;
            if (overlapX <= overlapY)
            {
                var direction = b.Box.cx() >= a.Box.cx() ? 1 : -1;
                a.Shift(-direction * overlapX * shareOfA, 0);
                b.Shift(direction * overlapX * shareOfB, 0);
            }
            else
            {
                var direction = b.Box.cy() >= a.Box.cy() ? 1 : -1;
                a.Shift(0, -direction * overlapY * shareOfA);
                b.Shift(0, direction * overlapY * shareOfB);
            }
            return true;
        }

        private sealed class Unit
        {
            public Rectangle Box;
            public readonly HashSet<GraphNode> Nodes = new HashSet<GraphNode>();
            public readonly List<Group> Groups = new List<Group>();
            public double Mass = 1;

            public static Unit Of(GraphNode node, Func<GraphNode, double> mass)
            {
                var unit = new Unit { Box = new Rectangle(node.x - node.width / 2, node.x + node.width / 2, node.y - node.height / 2, node.y + node.height / 2) };
                unit.Nodes.Add(node);
                unit.Mass = mass(node);
                return unit;
            }

            public static Unit Of(Group group, Func<GraphNode, double> mass)
            {
                var unit = new Unit { Box = group.bounds ?? Rectangle.Empty() };
                unit.Collect(group);
                unit.Mass = unit.Nodes.Count == 0 ? 1 : unit.Nodes.Max(mass);
                return unit;
            }

            private void Collect(Group group)
            {
                Groups.Add(group);
                foreach (var leaf in group.leaves ?? new List<GraphNode>())
                    Nodes.Add(leaf);
                if (group.anchorNode != null)
                    Nodes.Add(group.anchorNode);
                foreach (var child in group.groups ?? new List<Group>())
                    Collect(child);
            }

            public void Shift(double dx, double dy)
            {
                Box = new Rectangle(Box._x1 + dx, Box._x2 + dx, Box._y1 + dy, Box._y2 + dy);
                foreach (var node in Nodes)
                {
                    node.x += dx;
                    node.y += dy;
                    node.RecalculateBounds();
                }
                foreach (var group in Groups)
                    group.ChangeBoundsBy(dx, dx, dy, dy);
            }
        }
    }
}
