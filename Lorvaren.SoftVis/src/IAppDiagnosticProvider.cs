using System;

namespace Lorvaren.SoftVis
{
    /// <summary>
    /// Provides application diagnostic readings.
    /// </summary>
    public interface IAppDiagnosticProvider
    {
        /// <summary>
        /// Raised when the length of the queue of model events that is waiting for processing by plugins has changed.
        /// </summary>
        event Action<int> PluginModelEventQueueLengthChanged;

        /// <summary>
        /// Raised when the length of the queue of diagram events that is waiting for processing by plugins has changed.
        /// </summary>
        event Action<int> PluginDiagramEventQueueLengthChanged;

        /// <summary>
        /// Raised when the length of the queue of the UI-thread syncronization context has changed.
        /// </summary>
        event Action<int> DispatcherQueueLengthChanged;

        /// <summary>
        /// Raised when the length of the queue of diagram events that is waiting for processing by the UI updater has changed.
        /// </summary>
        event Action<int> UiUpdaterQueueLengthChanged;

        /// <summary>
        /// Raised when the length of the queue of diagram events that is waiting for processing by the layout algorithm has changed.
        /// </summary>
        event Action<int> LayoutEngineQueueLengthChanged;

        /// <summary>
        /// Raised when the layout algorithm's alpha parameter has changed.
        /// See: https://github.com/d3/d3-force/blob/master/README.md#simulation_alpha
        /// </summary>
        event Action<double> LayoutAlphaChanged;
    }
}
