/*
 * Declares a user control with an inheritable attached dictionary, StatusTextMap, which any
 * UIElement can set and which the control or its descendants can read.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Lorvaren.SoftVis.UI.Wpf.Views
{
    public partial class StatusControl : UserControl
    {
        public StatusControl()
        {
            InitializeComponent();
        }

        #region Public properties

        public IDictionary StatusTextMap
        {
            get => (IDictionary)GetValue(StatusTextMapProperty);
            set => SetValue(StatusTextMapProperty, value);
        }

        #endregion

        #region Public attached properties

        /// <summary>
        /// Registered as attached with the Inherits option, so a map set on an ancestor flows down
        /// the element tree. The default is null.
        /// </summary>
        public static readonly DependencyProperty StatusTextMapProperty =
            DependencyProperty.RegisterAttached(nameof(StatusTextMap), typeof(IDictionary), typeof(StatusControl),
                new FrameworkPropertyMetadata(default(IDictionary), FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// This static accessor pair lets XAML set the map on elements that are not a
        /// StatusControl.
        /// </summary>
        public static void SetStatusTextMap(UIElement element, IDictionary value)
        {
            element.SetValue(StatusTextMapProperty, value);
        }

        public static IDictionary GetStatusTextMap(UIElement element)
        {
            return (IDictionary)element.GetValue(StatusTextMapProperty);
        }

        #endregion
    }
}
