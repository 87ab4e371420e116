using System.Collections.Generic;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// What an exported image shows: copies of the shapes, moved by the offset that brings the diagram's top left
    /// (less the margin) to the image's origin.
    /// </summary>
    public sealed class DiagramImageViewModel
    {
        public DiagramImageViewModel(IReadOnlyList<IDiagramShapeUi> shapes, Vector2D offset)
        {
            Shapes = shapes;
            OffsetX = offset.Dx;
            OffsetY = offset.Dy;
        }

        public IReadOnlyList<IDiagramShapeUi> Shapes { get; }
        public double OffsetX { get; }
        public double OffsetY { get; }
    }
}
