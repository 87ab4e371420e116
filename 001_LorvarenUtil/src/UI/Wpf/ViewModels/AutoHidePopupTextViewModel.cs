using System;
using System.Windows.Threading;

namespace Lorvaren.Util.UI.Wpf.ViewModels
{
    /// <summary>
    /// A popup text (shown by PopupTextControl) that hides itself after a while.
    /// </summary>
    public class AutoHidePopupTextViewModel : ViewModelBase
    {
        private readonly DispatcherTimer _hideTimer;
        private string _text;
        private bool _isVisible;

        public AutoHidePopupTextViewModel(TimeSpan? autoHideAfter = null)
        {
            _hideTimer = new DispatcherTimer { Interval = autoHideAfter ?? TimeSpan.FromSeconds(5) };
            _hideTimer.Tick += (_, __) => Hide();
        }

        public string Text
        {
            get { return _text; }
            private set { _text = value; OnPropertyChanged(); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            private set { _isVisible = value; OnPropertyChanged(); }
        }

        public void Show(string text)
        {
            Text = text;
            IsVisible = true;
            _hideTimer.Stop();
            _hideTimer.Start();
        }

        public void Hide()
        {
            _hideTimer.Stop();
            IsVisible = false;
        }
    }
}
