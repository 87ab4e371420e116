/*
 * Base for licensed commands: ExecuteAsync runs the subclass's ExecuteCoreAsync on a pool thread,
 * logs the run, and turns any failure into false. Visibility is always true by default, and being
 * enabled follows the license state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.Util.Logging;
using Serilog.Events;
using Log = Serilog.Log;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App
{
    /// <summary>
    /// Base class for async commands that need an ILicensingService reference.
    /// </summary>
    public abstract class CommandBase
    {
        protected ILicensingService LicensingService { get; }

        protected CommandBase(ILicensingService licensingService)
        {
            LicensingService = licensingService;
        }

        public virtual Task<bool> IsVisibleAsync() => Task.FromResult(true);
        /// <summary>
        /// Subclasses that don't override this are enabled only while LicensingService reports a
        /// license.
        /// </summary>
        public virtual Task<bool> IsEnabledAsync() => Task.FromResult(LicensingService.LicensingInfo.IsLicensed);

        /// <summary>
        /// Wraps the execution of the command with a task and handles exceptions.
        /// </summary>
        public async Task<bool> ExecuteAsync(object parameter = null)
        {
            // Task.Run moves the whole command off the caller's thread, and ConfigureAwait(false)
            // keeps the continuation from returning to it.
            return await Task.Run(async () => await ExecuteAndHandleErrorsAsync(parameter)).ConfigureAwait(false);
        }

        private async Task<bool> ExecuteAndHandleErrorsAsync(object parameter)
        {
            try
            {
                // Complete is reached only when ExecuteCoreAsync returns without throwing, so a
                // failed or cancelled run is disposed without being completed.
                using var op = OperationEx.Begin(LogEventLevel.Information, "Executing {CommandName}", GetType().Name);
                var result = await ExecuteCoreAsync(parameter).ConfigureAwait(false);
                op.Complete();
                return result;
            }
            catch (OperationCanceledException)
            {
                Log.Information($"Operation {GetType().Name} was canceled.");
            }
            catch (Exception e)
            {
                Log.Error(e, $"Exception in {GetType().Name}:");
            }

            // Cancellation and any other exception both end here, so callers see false and must
            // check the log for the cause.
            return false;
        }

        protected static CancellationToken CreateCommandTimeoutToken()
        {
            // A token that will be cancelled after a pre-defined duration.
            var cancellationTokenSource = new CancellationTokenSource(AppDefaults.CommandTimeout);
            // With the 30 second CommandTimeout, a command passing this token to its awaits is
            // cancelled after that time and ends in the OperationCanceledException branch above.
            return cancellationTokenSource.Token;
        }

        protected abstract Task<bool> ExecuteCoreAsync(object parameter);
    }
}
