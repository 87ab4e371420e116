namespace Lorvaren.SoftVis.VisualStudioIntegration.Licensing
{
    /// <summary>
    /// The licensing state with the customer and the days left of a trial, as the licence gives them.
    /// </summary>
    public sealed record LicensingInfo(LicensingState State, string CustomerInfo = null, int RemainingTrialDays = default)
    {
        public bool IsLicensed => State is LicensingState.ValidTrial or LicensingState.ValidPermanent;
    }
}
