using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lorvaren.SoftVis.Modeling;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Specifies a viewmodel of a leaf node on a diagram.
    /// </summary>
    public interface ILeafNodeViewModel : IDiagramItemViewModel
    {
        /// <summary>
        /// The name of the node.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The tooltip text to show when hovering over the shape.
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// A textual description of the node.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// True when the description exists and it's not empty.
        /// </summary>
        bool DescriptionExists { get; }

        /// <summary>
        /// True when the description is visible. This is when the description exists and is toggled to be visible.
        /// </summary>
        bool IsDescriptionVisible { get; }

        /// <summary>
        /// The accessibility of the node.
        /// </summary>
        ModelNodeAccessibility Accessibility { get; }

        /// <summary>
        /// True when the content part (the members) of the node is visible.
        /// </summary>
        bool IsMemberListVisible { get; }

        /// <summary>
        /// True when the node is disposable. Set to true when a child node is expanded.
        /// </summary>
        bool IsDisposable { get; }

        /// <summary>
        /// The desireSize (width + height) of the header part.
        /// </summary>
        Size HeaderSize { get; }

        /// <summary>
        /// The desireSize (width + height) of the content (member area) part.
        /// </summary>
        Size MemberAreaSize { get; }

        /// <summary>
        /// The weight of the font to use when displaying the node name.
        /// </summary>
        FontWeight FontWeight { get; }

        /// <summary>
        /// The style of the font to use when displaying the node name.
        /// </summary>
        FontStyle FontStyle { get; }

        /// <summary>
        /// The text decoration collection to use to display the name.
        /// Currently used only to emphasize node names.
        /// </summary>
        TextDecorationCollection TextDecoration { get; }

        /// <summary>
        /// The members to be displayed in the member area of the node.
        /// </summary>
        IEnumerable<ILeafNodeMemberViewModel> Members { get; }

        /// <summary>
        /// True when node is busy (eg. run discoverExtensions or query its children).
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Cues that informs the user about the number of hierarchy related nodes that are not added to the diagram.
        /// </summary>
        IReadOnlyCollection<RelatedNodeCueViewModel> RelatedNodeCues { get; }

        /// <summary>
        /// A command that updates the layout when the width of the header part is changed. Used when the width of the
        /// content is changed unintentionally, eg. text is displayed as underlined.
        /// </summary>
        ICommand HeaderWidthChangedCommand { get; }

        /// <summary>
        /// A command that updates the layout when the height of the header part is changed. Used when the height of the
        /// content is changed unintentionally, eg. text is displayed as underlined.
        /// </summary>
        ICommand HeaderHeightChangedCommand { get; }

        /// <summary>
        /// Invoked for key presses on the node; the view binding decides what parameter it passes.
        /// </summary>
        ICommand KeyDownCommand { get; }

        /// <summary>
        /// Invoked on a left mouse press on the node. Members and label entries expose their own
        /// command of the same name.
        /// </summary>
        ICommand MouseLeftButtonDownCommand { get; }
    }
}
