/*
 * A test licensing service that always reports a valid trial with the full feature level;
 * activating a key or starting a trial returns the same info, and validation does nothing.
 */
using System;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;

namespace Lorvaren.SoftVis.Tests.Start
{
    /// <summary>
    /// A test's own licensing service that says licensed, for the jobs behind the licence.
    /// </summary>
    internal sealed class LicensedService : ILicensingService
    {
        /// <summary>
        /// Created once, so ActivateAsync and StartTrialAsync hand back this same instance whatever
        /// key or email they get.
        /// </summary>
        public LicensingInfo LicensingInfo { get; } = new LicensingInfo(LicensingState.ValidTrial);
        public event Action<LicensingInfo> LicensingInfoChanged;
        public FeatureLevel GetFeatureLevel() => FeatureLevel.Full;
        public Task ValidateLicensingStateAsync() => Task.CompletedTask;
        public Task<LicensingInfo> ActivateAsync(string licenseKey) => Task.FromResult(LicensingInfo);
        public Task<LicensingInfo> StartTrialAsync(string email = null) => Task.FromResult(LicensingInfo);
    }
}
