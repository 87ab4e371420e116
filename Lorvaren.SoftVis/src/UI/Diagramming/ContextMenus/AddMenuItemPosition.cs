/*
 * Chooses whether a new menu item goes last or first; AddLast is zero, the default.
 */
namespace Lorvaren.SoftVis.UI.Diagramming.ContextMenus
{
    public enum AddMenuItemPosition
    {
        AddLast = 0,
        AddFirst
    }
}
