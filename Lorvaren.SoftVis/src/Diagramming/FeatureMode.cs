/*
 * Enumerates four feature modes: two limited-trial states, trial, and activated.
 */
namespace Lorvaren.SoftVis.Diagramming
{
    public enum FeatureMode
    {
        LimitedTrialNotStarted,
        LimitedTrialExpired,
        Trial,
        Activated
    }
}
