using System.Windows;

namespace Lorvaren.Util.UI.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for PopupTextControl.xaml
    /// </summary>
    public partial class PopupTextControl
    {
        public PopupTextControl()
        {
            // Builds the visual tree from PopupTextControl.xaml; named elements are null before
            // this.
            InitializeComponent();
        }
    }
}
