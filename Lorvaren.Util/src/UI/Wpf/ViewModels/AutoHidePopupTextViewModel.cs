namespace Lorvaren.Util.UI.Wpf.ViewModels
{
    /// <summary>
    /// The view model of a PopupTextControl.
    /// </summary>
    public class AutoHidePopupTextViewModel : ViewModelBase
    {
    }
}
