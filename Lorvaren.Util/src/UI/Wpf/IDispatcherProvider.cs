/*
 * Declares one method that returns the Dispatcher for the UI thread.
 */
using System.Windows.Threading;

namespace Lorvaren.Util.UI.Wpf
{
    public interface IDispatcherProvider
    {
        Dispatcher GetUiThreadDispatcher();
    }
}
