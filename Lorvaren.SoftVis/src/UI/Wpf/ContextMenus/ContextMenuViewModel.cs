/*
 * Implements IContextMenu as the list of menu items given at construction; the property is never
 * reassigned afterwards.
 */
using System.Collections.Generic;

namespace Lorvaren.SoftVis.UI.Wpf.ContextMenus
{
    public sealed class ContextMenuViewModel : IContextMenu
    {
        public ContextMenuViewModel(IReadOnlyList<ContextMenuItemViewModel> items)
        {
            Items = items;
        }

        public IReadOnlyList<ContextMenuItemViewModel> Items { get; }
    }
}
