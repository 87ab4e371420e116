// Stands in for the Cola constraint-layout library (not served), with only the members DiagramColaAdapter calls.
using System;

namespace Cola
{
    /// <summary>
    /// Separation on axis "x" or "y" between the centres of two nodes, given by their index in ColaLayout.nodes():
    /// pos(right) - pos(left) >= gap, or == gap when equality is set.
    /// </summary>
    public class Constraint
    {
        internal readonly bool IsX;
        internal readonly int Left, Right;
        internal readonly double Gap;
        internal readonly bool Equality;

        public Constraint(string axis, int left, int right, double gap, bool equality = false)
        {
            if (axis != "x" && axis != "y")
                throw new ArgumentException($"Axis must be \"x\" or \"y\", not \"{axis}\".", nameof(axis));
            IsX = axis == "x";
            Left = left;
            Right = right;
            Gap = gap;
            Equality = equality;
        }
    }
}
