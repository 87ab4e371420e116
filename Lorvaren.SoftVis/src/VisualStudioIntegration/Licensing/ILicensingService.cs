/*
 * Exposes the current licensing info with a change event, a feature-level query, and async calls
 * that validate the state, activate a key, or start a trial with an optional email.
 */
using System;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Licensing
{
    public interface ILicensingService
    {
        LicensingInfo LicensingInfo { get; }

        event Action<LicensingInfo> LicensingInfoChanged;

        FeatureLevel GetFeatureLevel();

        Task ValidateLicensingStateAsync();

        Task<LicensingInfo> ActivateAsync(string licenseKey);

        Task<LicensingInfo> StartTrialAsync(string email = null);
    }
}
