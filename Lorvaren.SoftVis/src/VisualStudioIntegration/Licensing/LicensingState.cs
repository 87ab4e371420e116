namespace Lorvaren.SoftVis.VisualStudioIntegration.Licensing
{
    /// <summary>
    /// Represents the licensing state of SoftVis.
    /// </summary>
    public enum LicensingState
    {
        /// <summary>
        /// Unknown is zero, so an unset state reads as Unknown.
        /// </summary>
        Unknown,
        NotLicensed,
        ValidTrial,
        ExpiredTrial,
        ValidPermanent,
        Invalid,
        Error
    }
}
