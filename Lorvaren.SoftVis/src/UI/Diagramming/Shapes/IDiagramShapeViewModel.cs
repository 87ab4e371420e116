using System.Windows;
using Lorvaren.SoftVis.UI.Diagramming.MiniButtons;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Props/properties data for a diagram shape.
    /// If data changes then it takes care of updating UI.
    /// Has an underlying data element.
    /// </summary>
    public interface IDiagramShapeViewModel
    {
        /// <summary>
        /// The optional stereotype to display.
        /// </summary>
        string Stereotype { get; }

        /// <summary>
        /// The size of the font used in the shape. All other texts in the shape use a font size derived from this.
        /// </summary>
        double FontSize { get; }

        /// <summary>
        /// True when selected.
        /// </summary>
        bool IsSelected { get; }

        /// <summary>
        /// True when visible.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// True when focused.
        /// </summary>
        bool IsFocused { get; }

        /// <summary>
        /// True when highlighted.
        /// </summary>
        bool IsHighlighted { get; }

        /// <summary>
        /// True when the icon indicating a broken link should be displayed.
        /// </summary>
        bool DisplayBrokenLinkIcon { get; }

        /// <summary>
        /// VM that determines the appearance of mini buttons that are drawn over this shape.
        /// </summary>
        MiniButtonPanelViewModel MiniButtonPanel { get; }
    }
}
