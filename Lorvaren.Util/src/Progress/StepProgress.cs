namespace Lorvaren.Util.Progress
{
    /// <summary>
    /// Progress given as the current step of a number of steps; either may be unknown.
    /// </summary>
    public class StepProgress
    {
        public int? CurrentStep { get; }
        public int? TotalSteps { get; }

        public StepProgress(int? currentStep, int? totalSteps)
        {
            CurrentStep = currentStep;
            TotalSteps = totalSteps;
        }
    }
}
