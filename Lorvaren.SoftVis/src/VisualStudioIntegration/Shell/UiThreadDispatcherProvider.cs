using System.Windows.Threading;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Shell
{
    /// <summary>
    /// The dispatcher of Visual Studio's UI thread, captured on that thread.
    /// </summary>
    internal sealed class UiThreadDispatcherProvider : IDispatcherProvider
    {
        private readonly Dispatcher _dispatcher;

        public UiThreadDispatcherProvider(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public Dispatcher GetUiThreadDispatcher() => _dispatcher;
    }
}
