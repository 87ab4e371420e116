/*
 * Converts points and rectangles both ways between world space and screen space, but vectors only
 * from screen space to world space, through overloads of two method names.
 */
using System.Windows;

namespace Lorvaren.SoftVis.UI.Diagramming.Viewport
{
    public interface IWorldToScreenProjector
    {
        Point ProjectFromWorldSpaceToScreenSpace(Point pointInWorldSpace);
        Rect ProjectFromWorldSpaceToScreenSpace(Rect rectInWorldSpace);
        Point ProjectFromScreenSpaceToWorldSpace(Point pointInScreenSpace);
        Rect ProjectFromScreenSpaceToWorldSpace(Rect rectInScreenSpace);
        Vector ProjectFromScreenSpaceToWorldSpace(Vector vectorInScreenSpace);
    }
}
