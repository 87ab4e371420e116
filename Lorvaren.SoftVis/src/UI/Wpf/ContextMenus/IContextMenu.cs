using System.Collections.Generic;

namespace Lorvaren.SoftVis.UI.Wpf.ContextMenus
{
    /// <summary>
    /// The items of a context menu; the view builds the menu from them.
    /// </summary>
    public interface IContextMenu
    {
    }
}
