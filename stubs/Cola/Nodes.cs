// Stands in for the Cola constraint-layout library (not served), with only the members DiagramColaAdapter calls.
namespace Cola
{
    /// <summary>What the layout reads of any node: its size.</summary>
    public interface InputNode
    {
        double width { get; }
        double height { get; }
    }

    /// <summary>A node that links can point at.</summary>
    public interface INode : InputNode
    {
    }

    /// <summary>
    /// A layout node: (x, y) is its centre. A fixed node (isfixed) is held at (px, py), or where it stood when the
    /// layout started if px/py are NaN, with the weight fixedWeight (null: the library default).
    /// The methods that move or resize a node keep bounds in step and move a set (px, py) along with the centre.
    /// </summary>
    public class GraphNode : INode
    {
        public double x, y;
        public double px = double.NaN, py = double.NaN;
        public int index, id;
        public bool isfixed, isVirtual;
        public double? fixedWeight;
        public Group parent;
        public Rectangle bounds;

        public double width { get; set; }
        public double height { get; set; }

        public GraphNode(double x, double y, double width, double height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
            RecalculateBounds();
        }

        public void RecalculateBounds() =>
            bounds = new Rectangle(x - width / 2, x + width / 2, y - height / 2, y + height / 2);

        public void ChangeCenterTo(double x, double y) => MoveCenterBy(x - this.x, y - this.y);

        public void SetXAndRecalculateBounds(double x) => MoveCenterBy(x - this.x, 0);

        public void SetYAndRecalculateBounds(double y) => MoveCenterBy(0, y - this.y);

        /// <summary>Resizes the node; its left and top edges stay where they are.</summary>
        public void UpdateSizeWithFixedTopLeft(double width, double height) =>
            ChangeBoundsBy(0, width - this.width, 0, height - this.height);

        /// <summary>Moves the left, right, top and bottom edges by the given amounts.</summary>
        public void ChangeBoundsBy(double dx1, double dx2, double dy1, double dy2)
        {
            width += dx2 - dx1;
            height += dy2 - dy1;
            MoveCenterBy((dx1 + dx2) / 2, (dy1 + dy2) / 2);
        }

        private void MoveCenterBy(double dx, double dy)
        {
            x += dx;
            y += dy;
            if (!double.IsNaN(px)) px += dx;
            if (!double.IsNaN(py)) py += dy;
            RecalculateBounds();
        }
    }
}
