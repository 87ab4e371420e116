/*
 * View models derive from this base and call OnPropertyChanged from a property; with no argument,
 * the compiler passes that property's name, and with no listeners nothing is raised.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorvaren.Util.UI.Wpf.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
