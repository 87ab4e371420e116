/*
 * Turns LicensingInfo values into user-facing text: ToDescription picks a message for each
 * licensing state, and ToActivationOutcomeMessage reuses that message, followed by a support line,
 * when an activation did not produce a license.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.UI
{
    using System;
    using Licensing;

    /// <summary>
    /// Contains presentation-related helper methods for licensing concepts.
    /// </summary>
    public static class LicensingInfoPresentationHelpers
    {
        /// <summary>
        /// These follow-up lines are appended after a newline. The activate-only text is used for
        /// an expired trial, where starting a new trial is not offered.
        /// </summary>
        private const string ActivateText = "Please activate CalroFen with a valid license key.";
        private const string ActivateOrStartTrialText = "Please activate CalroFen with a valid license key or start a trial period.";
        private const string GetSupportText = "For assistance, contact us at: support@vendor.example";

        public static string ToDescription(this LicensingInfo licensingInfo)
        {
            // States without their own case, such as NotLicensed and Invalid, fall to the default
            // message, which offers both activation and a trial.
            switch (licensingInfo.State)
            {
                case LicensingState.Unknown:
                    return "Initializing...";
                case LicensingState.ValidPermanent:
                    return "This product is licensed to: " + GetCustomerInfoText(licensingInfo.CustomerInfo);
                case LicensingState.ValidTrial:
                    return $"Trial version ({licensingInfo.RemainingTrialDays} days left)";
                case LicensingState.ExpiredTrial:
                    return "Trial version expired." + Environment.NewLine + ActivateText;
                case LicensingState.Error:
                    return "Could not find or validate license key. Please make sure that your network connection is working.";
                default:
                    return "License key not found or invalid." + Environment.NewLine + ActivateOrStartTrialText;
            }
        }

        private static string GetCustomerInfoText(string customerInfo)
        {
            // An empty string is replaced by a placeholder; the adapter produces one when the
            // owner has neither names nor an email.
            return !string.IsNullOrEmpty(customerInfo) ? customerInfo : "(no customer info found)";
        }

        public static string ToActivationOutcomeMessage(this LicensingInfo licensingInfo)
        {
            // On failure the text is a heading, a blank line, the state description and then the
            // support contact line.
            return licensingInfo.IsLicensed
                ? "Activation succeeded."
                : "Activation failed." + Environment.NewLine
                    + Environment.NewLine
                    + licensingInfo.ToDescription() + Environment.NewLine
                    + GetSupportText;
        }
    }
}
