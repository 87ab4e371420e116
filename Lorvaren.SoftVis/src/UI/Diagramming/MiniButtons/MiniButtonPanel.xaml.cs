/*
 * A WPF user control that declares three inheritable attached properties: a tooltip map, a content
 * template map and a related-node selector height limit. A value set on any element higher in the
 * tree reaches every descendant that does not set its own. Each property can be read or written
 * through the static Get/Set pair, and the two maps also through instance wrappers. The control's
 * remaining logic forwards context menu opening and closing, and resize-grip double-clicks, to
 * view models found through DataContext.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Diagramming.MiniButtons
{
    /// <summary>
    /// Interaction logic for MiniButtonPanel.xaml
    /// </summary>
    public partial class MiniButtonPanel : UserControl
    {
        /// <summary>
        /// Dependency prop for MiniButtonToolTipMappings
        /// </summary>
        public static readonly DependencyProperty MiniButtonToolTipMapProperty
            = DependencyProperty.RegisterAttached("MiniButtonToolTipMap", typeof(IDictionary), typeof(MiniButtonPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// This wrapper and the static Get/Set accessors read and write the same attached property.
        /// </summary>
        public IDictionary MiniButtonToolTipMap
        {
            // The metadata default is null, so this returns null unless this element or an
            // ancestor has set a dictionary.
            get => (IDictionary)GetValue(MiniButtonToolTipMapProperty);
            set => SetValue(MiniButtonToolTipMapProperty, value);
        }

        /// <summary>
        /// Dependency prop for MiniButtonContentTemplateMappings
        /// </summary>
        public static readonly DependencyProperty MiniButtonContentTemplateMapProperty
            = DependencyProperty.RegisterAttached("MiniButtonContentTemplateMap", typeof(IDictionary), typeof(MiniButtonPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Like the tooltip map wrapper, this reads and writes the same attached property as the
        /// static accessors, so both routes see one value.
        /// </summary>
        public IDictionary MiniButtonContentTemplateMap
        {
            get => (IDictionary)GetValue(MiniButtonContentTemplateMapProperty);
            set => SetValue(MiniButtonContentTemplateMapProperty, value);
        }

        /// <summary>
        /// This is the selector height limit used when no element up the tree sets
        /// RelatedNodeSelectorMaxHeight.
        /// </summary>
        private const double RelatedNodeSelectorMaxHeightDefault = 320;

        /// <summary>
        /// This property is inherited too, but it has no instance wrapper, so it is only reachable
        /// through the static accessors.
        /// </summary>
        public static readonly DependencyProperty RelatedNodeSelectorMaxHeightProperty
            = DependencyProperty.RegisterAttached("RelatedNodeSelectorMaxHeight", typeof(double), typeof(MiniButtonPanel), new FrameworkPropertyMetadata(RelatedNodeSelectorMaxHeightDefault, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// The static accessors let markup set the map on any UIElement, such as a container above
        /// many panels, and not only on a MiniButtonPanel.
        /// </summary>
        public static void SetMiniButtonToolTipMap(UIElement element, IDictionary value)
        {
            element.SetValue(MiniButtonToolTipMapProperty, value);
        }

        public static IDictionary GetMiniButtonToolTipMap(UIElement element)
        {
            return (IDictionary)element.GetValue(MiniButtonToolTipMapProperty);
        }

        public static void SetMiniButtonContentTemplateMap(UIElement element, IDictionary value)
        {
            element.SetValue(MiniButtonContentTemplateMapProperty, value);
        }

        public static IDictionary GetMiniButtonContentTemplateMap(UIElement element)
        {
            return (IDictionary)element.GetValue(MiniButtonContentTemplateMapProperty);
        }

        public static void SetRelatedNodeSelectorMaxHeight(UIElement element, double value)
        {
            element.SetValue(RelatedNodeSelectorMaxHeightProperty, value);
        }

        /// <summary>
        /// The cast to double is safe because the property is registered as double with a double
        /// default. With nothing set up the tree, it returns 320.
        /// </summary>
        public static double GetRelatedNodeSelectorMaxHeight(UIElement element)
        {
            return (double)element.GetValue(RelatedNodeSelectorMaxHeightProperty);
        }

        public MiniButtonPanel()
        {
            // Builds the control's visual tree from its markup.
            InitializeComponent();
        }

        /// <summary>
        /// If DataContext is null or another type, the null-conditional turns the event into a
        /// no-op. The event args are left untouched, so the menu is never cancelled here.
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e) => (DataContext as MiniButtonPanelViewModel)?.OnContextMenuOpening();

        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e) => (DataContext as MiniButtonPanelViewModel)?.OnContextMenuClosing();

        /// <summary>
        /// The view model comes from the grip's own DataContext, not the panel's, so each grip runs
        /// its own command. Nothing happens if the sender is not a FrameworkElement or its context
        /// is not a ResizeGripViewModel.
        /// </summary>
        private void OnResizeGripDoubleClick(object sender, MouseButtonEventArgs e) => ((sender as FrameworkElement)?.DataContext as ResizeGripViewModel)?.DoubleClickCommand.Execute();
    }
}
