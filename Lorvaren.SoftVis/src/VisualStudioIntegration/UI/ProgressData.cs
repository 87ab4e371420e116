namespace Lorvaren.SoftVis.VisualStudioIntegration.UI
{
    using Lorvaren.Util.Progress;

    /// <summary>
    /// Progress data to be sent to the progress dialog.
    /// </summary>
    public sealed class ProgressData : StepProgress
    {
        /// <summary>
        /// Text to be displayed in the progress window.
        /// </summary>
        public string ProgressText { get; }

        /// <summary>
        /// Indicates whether the operation can be canceled.
        /// </summary>
        public bool IsCancelable { get; }

        /// <summary>
        /// The step counts are optional and passed unchanged to StepProgress. Progress is
        /// cancelable by default, so non-cancelable work must pass false explicitly.
        /// </summary>
        public ProgressData(string progressText, bool isCancelable = true, int? currentStep = null, int? totalSteps = null)
            : base(currentStep, totalSteps)
        {
            ProgressText = progressText;
            IsCancelable = isCancelable;
        }
    }
}
