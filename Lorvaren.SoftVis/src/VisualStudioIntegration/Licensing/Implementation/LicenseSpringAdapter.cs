/*
 * Adapts the LicenseSpring license manager to the application's licensing service. Checking the
 * stored license, activating a key and acquiring a trial each produce a LicensingInfo value. Each
 * public operation registers a task with the task monitor, runs its work inside
 * HandleLicenseErrorsAsync, which maps LicenseSpring exceptions to failure states, and finishes
 * the task in a finally block. Blocking server calls go through
 * PerformOnlineLicenseOperationAsync, which runs them on the thread pool and yields null on
 * network or server errors, so callers report Error. Assigning the LicensingInfo property raises
 * LicensingInfoChanged.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Licensing.Implementation
{
    using System;
    using System.Text;
    using System.Threading.Tasks;
    using Lorvaren.SoftVis.Diagramming;
    using Lorvaren.Util.TaskMonitoring;
    using LicenseSpring;
    using Serilog;

    /// <summary>
    /// Provides implementation for the ILicensingService API using LicenseSpring's implementation.
    /// </summary>
    internal sealed class LicenseSpringAdapter : ILicensingService
    {
        /// <summary>
        /// Tracks each running licensing operation; each public method registers with TryAddTask
        /// and releases the id with FinishTask.
        /// </summary>
        private readonly ITaskMonitor _taskMonitor;
        /// <summary>
        /// Shared manager from LicenseManager.GetInstance, initialized once in the constructor;
        /// every license lookup, activation and trial request goes through it.
        /// </summary>
        private readonly ILicenseManager _licenseManager;
        /// <summary>
        /// Last known licensing state. After construction it is replaced only through the
        /// LicensingInfo setter, so subscribers hear of every change.
        /// </summary>
        private LicensingInfo _licensingInfo;

        /// <summary>
        /// Raised with the new value on every assignment to LicensingInfo, even when the state has
        /// not changed.
        /// </summary>
        public event Action<LicensingInfo> LicensingInfoChanged;

        public LicenseSpringAdapter(ITaskMonitor taskMonitor)
        {
            // The library's logging is switched on only when the LorvarenLogFolder variable exists;
            // its value is never read here.
            var logLinceneOperations = Environment.GetEnvironmentVariable("LorvarenLogFolder") != null;

            _taskMonitor = taskMonitor;
            // Initialize must run before any CurrentLicense, ActivateLicense or GetTrialLicense
            // call made by the methods below.
            _licenseManager = LicenseManager.GetInstance();
            _licenseManager.Initialize(GetConfiguration(logLinceneOperations));
            // Unknown until the first validation finishes; the field is set directly, so no
            // LicensingInfoChanged event fires during construction.
            _licensingInfo = new LicensingInfo(LicensingState.Unknown);
        }

        /// <summary>
        /// Builds the library configuration from fixed product credentials and name strings plus
        /// extended options; the enableLogging flag is passed through unchanged.
        /// </summary>
        private static Configuration GetConfiguration(bool enableLogging)
        {
            // Device IDs are computed with the MAC address algorithm, and network information
            // collection is switched on.
            var extendedOptions = new ExtendedOptions
            {
                LicenseFilePath = null,
                HardwareID = "", // This will disable the hardware-locked nature of node-locked licensing
                DeviceIdAlgorithm = DeviceIDAlgorithm.MACAddress,
                CollectNetworkInfo = true,
                EnableLogging = enableLogging
            };

            return new Configuration
            (
                "YOUR_PRODUCT_ID",
                "YOUR_API_KEY",
                "diagramtool",
                "CalroFen",
                "1.4.1",
                extendedOptions
            );
        }

        /// <summary>
        /// Reading never contacts the server; the setter always notifies LicensingInfoChanged
        /// subscribers.
        /// </summary>
        public LicensingInfo LicensingInfo
        {
            get => _licensingInfo;
            set
            {
                _licensingInfo = value;
                LicensingInfoChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Decided from the cached state alone, so it does not wait for any validation that is
        /// still running.
        /// </summary>
        public FeatureLevel GetFeatureLevel() => LicensingInfo.IsLicensed ? FeatureLevel.Full : FeatureLevel.Limited;

        /// <summary>
        /// Re-evaluates the stored license and publishes the result through the setter, so
        /// subscribers are notified even when the result equals the previous state.
        /// </summary>
        public async Task ValidateLicensingStateAsync()
        {
            Log.Debug($"Entering {nameof(ValidateLicensingStateAsync)}");

            // The id returned here is released in the finally block even when the check throws.
            var (monitoredTaskId, _) = _taskMonitor.TryAddTask(nameof(ILicensingService));
            try
            {
                // Library exceptions become ExpiredTrial, Invalid or NotLicensed here, so the
                // stored state is overwritten rather than left stale.
                LicensingInfo = await HandleLicenseErrorsAsync(CheckCurrentLicenseAsync);
                Log.Debug($"{nameof(ValidateLicensingStateAsync)} {nameof(LicensingInfo)}={LicensingInfo}");
            }
            finally
            {
                _taskMonitor?.FinishTask(monitoredTaskId.Value);
            }
        }

        /// <summary>
        /// Activates a key and returns the outcome to the caller for display.
        /// </summary>
        public async Task<LicensingInfo> ActivateAsync(string licenseKey)
        {
            Log.Debug($"Entering {nameof(ActivateAsync)}");

            var (monitoredTaskId, _) = _taskMonitor.TryAddTask(nameof(ILicensingService));

            try
            {
                var activationResult = await HandleLicenseErrorsAsync(() => ActivateLicenseAsync(licenseKey));
                Log.Debug($"{nameof(ActivateAsync)} {nameof(activationResult)}={activationResult}");

                // Only a licensed result is stored, so a failed attempt, such as a mistyped key,
                // keeps any earlier valid state.
                if (activationResult.IsLicensed)
                    LicensingInfo = activationResult;

                return activationResult;
            }
            finally
            {
                // FinishTask runs only when TryAddTask produced an id.
                monitoredTaskId?.Apply(x => _taskMonitor?.FinishTask(x));
            }
        }

        /// <summary>
        /// It is allowed to start a trial without specifying an email address, but it can help the licensing
        /// backend the ensure that trial licenses are only activated once per email address.
        /// </summary>
        public async Task<LicensingInfo> StartTrialAsync(string email = null)
        {
            Log.Debug($"Entering {nameof(StartTrialAsync)}");

            var (monitoredTaskId, _) = _taskMonitor.TryAddTask(nameof(ILicensingService));

            try
            {
                // Requests and activates a trial; as in ActivateAsync, the result is stored only
                // when it is licensed.
                var activationResult = await HandleLicenseErrorsAsync(() => AcquireTrialLicenseAsync(email));
                Log.Debug($"{nameof(StartTrialAsync)} {nameof(activationResult)}={activationResult}");

                if (activationResult.IsLicensed)
                    LicensingInfo = activationResult;

                return activationResult;
            }
            finally
            {
                monitoredTaskId?.Apply(x => _taskMonitor?.FinishTask(x));
            }
        }

        /// <summary>
        /// Validates the stored license, refreshing it online when due. Example with both limits at
        /// 5: last checked 7 days ago means an online check is tried; if it fails and the count
        /// stays 7, the license is still valid, but at 11 days (more than 5 + 5) it becomes
        /// Invalid.
        /// </summary>
        private async Task<LicensingInfo> CheckCurrentLicenseAsync()
        {
            Log.Debug($"Entering {nameof(CheckCurrentLicenseAsync)}");
            const int onlineCheckPeriodInDays = 5;
            const int maxLicenseStartDateOffsetInDays = 5;

            // No stored license means nothing was ever activated; NotLicensed is returned without
            // contacting the server.
            var license = _licenseManager.CurrentLicense();
            if (license == null)
            {
                Log.Debug($"{nameof(CheckCurrentLicenseAsync)} no current license found.");
                return new LicensingInfo(LicensingState.NotLicensed);
            }

            // Always do local check first.
            Log.Debug($"{nameof(CheckCurrentLicenseAsync)} performing local check.");
            // Anything it throws is handled by HandleLicenseErrorsAsync, because this method
            // always runs inside it.
            license.LocalCheck();

            // Perform online check when last (online) check is older than expiration period.
            var needsOnlineCheck = license.DaysPassedSinceLastCheck() > onlineCheckPeriodInDays;
            var onlineCheckAvailable = _licenseManager.IsOnline(false);
            Log.Debug($"{nameof(CheckCurrentLicenseAsync)} {nameof(needsOnlineCheck)}={needsOnlineCheck}, {nameof(onlineCheckAvailable)}={onlineCheckAvailable}.");

            // A network failure inside the check is logged and swallowed by
            // PerformOnlineLicenseOperationAsync, so the method goes on and judges the license by
            // the age of its last check.
            if (needsOnlineCheck & onlineCheckAvailable)
            {
                Log.Debug($"{nameof(CheckCurrentLicenseAsync)} performing online check.");
                // The return value of Check is discarded; the age test below reads
                // DaysPassedSinceLastCheck again after it.
                await PerformOnlineLicenseOperationAsync(() => license.Check());
            }

            // If online check wasn't successful for a maximum check window, license is invalid.
            if (license.DaysPassedSinceLastCheck() > onlineCheckPeriodInDays + maxLicenseStartDateOffsetInDays)
            {
                Log.Debug($"{nameof(CheckCurrentLicenseAsync)} max offline period passed.");
                return new LicensingInfo(LicensingState.Invalid);
            }

            // Reaching here means the license passed the local check and is within the offline
            // window.
            return ToValidLicenseInfo(license);
        }

        /// <summary>
        /// Turns the key into a LicenseID and activates it online. A null result from a network or
        /// server failure becomes Error, while other library exceptions propagate to
        /// HandleLicenseErrorsAsync.
        /// </summary>
        private async Task<LicensingInfo> ActivateLicenseAsync(string licenseKey)
        {
            Log.Debug($"Entering {nameof(ActivateLicenseAsync)}");

            var licenseId = LicenseID.FromKey(licenseKey);
            var license = await PerformOnlineLicenseOperationAsync(() => _licenseManager.ActivateLicense(licenseId));
            return license == null ? new LicensingInfo(LicensingState.Error) : ToValidLicenseInfo(license);
        }

        private async Task<LicensingInfo> AcquireTrialLicenseAsync(string email)
        {
            Log.Debug($"Entering {nameof(AcquireTrialLicenseAsync)}");

            // A null or empty email requests the trial without customer details.
            Customer customer = string.IsNullOrEmpty(email) ? null : new Customer(email);
            // Two online steps, fetching a trial id and then activating it; if either call fails,
            // Error is returned and the next step is skipped.
            var licenseId = await PerformOnlineLicenseOperationAsync(() => _licenseManager.GetTrialLicense(customer));
            if (licenseId == null)
                return new LicensingInfo(LicensingState.Error);

            var license = await PerformOnlineLicenseOperationAsync(() => _licenseManager.ActivateLicense(licenseId));
            if (license == null)
                return new LicensingInfo(LicensingState.Error);

            // Status is read only for the log entry.
            var licenseStatus = license.Status();
            Log.Debug($"{nameof(AcquireTrialLicenseAsync)} {nameof(licenseStatus)}={licenseStatus}");
            return ToValidLicenseInfo(license);
        }

        /// <summary>
        /// Wraps a licensing operation and converts the three listed library exception types into
        /// states; exceptions of any other type propagate to the caller.
        /// </summary>
        private static async Task<LicensingInfo> HandleLicenseErrorsAsync(
            Func<Task<LicensingInfo>> licenseCheckAsyncFunc)
        {
            try
            {
                return await licenseCheckAsyncFunc.Invoke();
            }
            catch (TrialLicenseExpiredException e)
            {
                Log.Information(e, "Trial license expired.");
                return new LicensingInfo(LicensingState.ExpiredTrial);
            }
            catch (LicenseStateException e)
            {
                Log.Information(e, "License state exception.");
                return new LicensingInfo(LicensingState.Invalid);
            }
            catch (LicenseSpringException e)
            {
                Log.Error(e, "Error while getting license info.");
                return new LicensingInfo(LicensingState.NotLicensed);
            }
        }

        /// <summary>
        /// Runs a blocking library call on the thread pool. The four listed network and server
        /// exceptions are logged and turned into default(T), which is null for the license and
        /// license-id types used here; any other exception propagates.
        /// </summary>
        private static async Task<T> PerformOnlineLicenseOperationAsync<T>(Func<T> onlineAction)
        {
            try
            {
                return await Task.Run(onlineAction);
            }
            catch (NetworkException e)
            {
                Log.Error(e, "Network error during online license check.");
            }
            catch (APINotFoundException e)
            {
                Log.Error(e, "LicenseSpring API not found during online license check.");
            }
            catch (UnknownLicenseSpringException e)
            {
                Log.Error(e, "Unknown LicenseSpring error during online license check.");
            }
            catch (LicenseServerException e)
            {
                Log.Error(e, "LicenseSpring server error during online license check.");
            }

            return default(T);
        }

        /// <summary>
        /// Callers use this only after a successful check or activation, so the state is always one
        /// of the two valid ones.
        /// </summary>
        private static LicensingInfo ToValidLicenseInfo(ILicense license)
        {
            return new LicensingInfo(
                GetValidLicenseState(license),
                GetCustomerInfo(license),
                license.DaysRemaining());
        }

        private static LicensingState GetValidLicenseState(ILicense license)
        {
            return license.IsTrial() ? LicensingState.ValidTrial : LicensingState.ValidPermanent;
        }

        /// <summary>
        /// Formats the owner. Example: first name F, last name L and email E give "F L (E)";
        /// without names it gives just "E"; without email, "F L"; if all three are empty, the
        /// result is an empty string.
        /// </summary>
        private static string GetCustomerInfo(ILicense license)
        {
            var customer = license.Owner();
            var sb = new StringBuilder();

            if (!string.IsNullOrEmpty(customer.FirstName))
                sb.Append(customer.FirstName);

            if (!string.IsNullOrEmpty(customer.LastName))
            {
                // The space is added only when a first name precedes the last name.
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(customer.LastName);
            }

            if (!string.IsNullOrEmpty(customer.Email))
                sb.Append(sb.Length > 0 ? $" ({customer.Email})" : customer.Email);

            return sb.ToString();
        }
    }
}
