/*
 * Declares a hierarchical menu whose Add, AddColor, AddSeparator and AddSubmenu methods each place
 * the new entry last unless AddFirst is given.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Lorvaren.SoftVis.UI.Diagramming.ContextMenus
{
    /// <summary>
    /// Represents a hierarchical menu.
    /// </summary>
    public interface IContextMenu
    {
        ICollection<IMenuItem> Items { get; }

        void Add(
            string name,
            ICommand command,
            object commandParameter = null,
            AddMenuItemPosition position = AddMenuItemPosition.AddLast);

        /// <summary>
        /// Works like Add, but also takes a resource dictionary of brushes for the colour entry.
        /// </summary>
        void AddColor(
            string name,
            ResourceDictionary brushResourceDictionary,
            ICommand command,
            object commandParameter = null,
            AddMenuItemPosition position = AddMenuItemPosition.AddLast);

        void AddSeparator(AddMenuItemPosition position = AddMenuItemPosition.AddLast);

        /// <summary>
        /// Returns the new submenu so items can be added to it, while GetSubmenu finds an existing
        /// submenu by name.
        /// </summary>
        IContextMenu AddSubmenu(string name, AddMenuItemPosition position = AddMenuItemPosition.AddLast);

        IContextMenu GetSubmenu(string name);
    }
}
