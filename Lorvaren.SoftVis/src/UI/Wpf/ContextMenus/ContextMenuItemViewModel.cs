/*
 * Holds one context menu entry: the header text to show and the command run when the entry is
 * chosen.
 */
using System.Windows.Input;

namespace Lorvaren.SoftVis.UI.Wpf.ContextMenus
{
    public sealed class ContextMenuItemViewModel
    {
        public ContextMenuItemViewModel(string header, ICommand command)
        {
            Header = header;
            Command = command;
        }

        public string Header { get; }
        public ICommand Command { get; }
    }
}
