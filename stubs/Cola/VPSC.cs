// Stands in for the Cola constraint-layout library (not served), with only the members DiagramColaAdapter calls.
using System;

namespace Cola
{
    public static class VPSC
    {
        /// <summary>Recomputes the bounds of the group and of every group below it; returns the group's bounds.</summary>
        public static Rectangle computeGroupBounds(Group root)
        {
            if (root == null)
                throw new ArgumentNullException(nameof(root));
            return root.computeGroupBounds();
        }
    }
}
