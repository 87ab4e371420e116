// Part of the Visual Studio host stand-in: Visual Studio's UI thread, played by a thread that runs a dispatcher loop.
using System.Threading;
using System.Windows.Threading;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioHost
{
    internal sealed class ConsoleUiThread : IDispatcherProvider
    {
        private Dispatcher _dispatcher;

        public ConsoleUiThread()
        {
            using (var isReady = new ManualResetEventSlim())
            {
                new Thread(() =>
                {
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    isReady.Set();
                    Dispatcher.Run();
                }) { IsBackground = true, Name = "UI thread" }.Start();
                isReady.Wait();
            }
        }

        public Dispatcher GetUiThreadDispatcher() => _dispatcher;
    }
}
