/*
 * Clears the model by cancelling every monitored task and emptying the model. It also clears the
 * caches of the relationship finder and the reference location finder when they are the concrete
 * Roslyn implementations. A static flag, guarded by a static lock, marks a clear in progress for
 * every instance of the command. IsEnabledAsync reports the command disabled while that flag is
 * set.
 */
using System.Threading.Tasks;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.Util.TaskMonitoring;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    internal sealed class ClearModelCommand : CommandBase
    {
        private readonly IModelEntity _model;
        private readonly IRoslynRelationshipFinder _roslynRelationshipFinder;
        private readonly IReferenceLocationFinder _referenceLocationFinder;
        private readonly ITaskMonitor _taskMonitor;

        /// <summary>
        /// Static, so the lock and the running flag are shared by every instance of this command.
        /// </summary>
        private static readonly object LockObject = new object();
        private static bool _isRunning;

        public ClearModelCommand(ILicensingService licensingService, IModelEntity model,
            IRoslynRelationshipFinder roslynRelationshipFinder, IReferenceLocationFinder referenceLocationFinder, ITaskMonitor taskMonitor)
            : base(licensingService)
        {
            _model = model;
            _roslynRelationshipFinder = roslynRelationshipFinder;
            _referenceLocationFinder = referenceLocationFinder;
            _taskMonitor = taskMonitor;
        }

        public override async Task<bool> IsEnabledAsync()
        {
            if (!await base.IsEnabledAsync())
                return false;

            lock (LockObject)
            {
                return !_isRunning;
            }
        }

        protected override Task<bool> ExecuteCoreAsync(object parameter)
        {
            lock (LockObject)
            {
                _isRunning = true;
            }

            try
            {
                // Monitored tasks are cancelled before the model is cleared, so running background
                // work is stopped before its model is emptied.
                _taskMonitor.CancelAll();
                _model.Clear();

                // Caches are cleared only when the injected objects are these concrete types; any
                // other implementation of the interfaces keeps its cache.
                if (_roslynRelationshipFinder is RoslynRelationshipFinder roslynRelationshipFinder)
                    roslynRelationshipFinder.ClearCache();

                if (_referenceLocationFinder is ReferencingSymbolFinder referenceLocationFinder)
                    referenceLocationFinder.ClearCache();
            }
            finally
            {
                // The finally block resets the flag even when clearing throws, so the command
                // cannot stay disabled after a failure.
                lock (LockObject)
                {
                    _isRunning = false;
                }
            }

            // All of the work above is synchronous; the result is only wrapped in a completed
            // task.
            return Task.FromResult(true);
        }
    }
}
