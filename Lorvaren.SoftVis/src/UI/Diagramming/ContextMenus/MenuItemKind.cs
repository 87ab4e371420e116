/*
 * Distinguishes plain items, submenus, separators and their colour variants in menus.
 */
namespace Lorvaren.SoftVis.UI.Diagramming.ContextMenus
{
    public enum MenuItemKind
    {
        MenuItem,
        Submenu,
        Separator,
        ColorMenuItem,
        ColorSubmenu
    }
}
