// Stands in for the Cola constraint-layout library (not served), with only the members DiagramColaAdapter calls.
using System.Collections.Generic;

namespace Cola
{
    /// <summary>
    /// A group of leaves and child groups. Its bounds are the union of its members' bounds plus padding.
    /// The corner and anchor node fields are the caller's bookkeeping; the layout moves the anchor with the group.
    /// </summary>
    public class Group
    {
        public List<GraphNode> leaves = new List<GraphNode>();
        public List<Group> groups = new List<Group>();
        public Group parent;
        public double padding;
        public double stiffness;
        public Rectangle bounds;
        public bool isVirtual;
        public int id;
        public GraphNode topLeftCornerNode, topRightCornerNode, bottomLeftCornerNode, bottomRightCornerNode, anchorNode;

        /// <summary>Recomputes the bounds of the child groups, then this group's own. A group without members keeps its bounds.</summary>
        public Rectangle computeGroupBounds()
        {
            var memberBounds = new List<Rectangle>();
            if (leaves != null)
                foreach (var leaf in leaves)
                    memberBounds.Add(leaf.bounds);
            if (groups != null)
                foreach (var group in groups)
                    memberBounds.Add(group.computeGroupBounds());

            var union = Rectangle.Union(memberBounds);
            if (union.IsEmpty)
                return bounds ??= Rectangle.Empty();

            bounds = new Rectangle(union._x1 - padding, union._x2 + padding, union._y1 - padding, union._y2 + padding);
            return bounds;
        }

        /// <summary>Moves the left, right, top and bottom edges of the bounds; the members are not moved.</summary>
        public void ChangeBoundsBy(double dx1, double dx2, double dy1, double dy2)
        {
            if (bounds == null)
                return;
            bounds = new Rectangle(bounds._x1 + dx1, bounds._x2 + dx2, bounds._y1 + dy1, bounds._y2 + dy2);
        }
    }
}
