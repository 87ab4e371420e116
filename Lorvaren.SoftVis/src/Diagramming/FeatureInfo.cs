/*
 * Holds a diagram's feature level and mode, plus optional remaining trial days.
 */
namespace Lorvaren.SoftVis.Diagramming
{
    public readonly record struct FeatureInfo(FeatureLevel FeatureLevel, FeatureMode FeatureMode, int? RemainingTrialDays)
    {
        public bool IsFullFeatureMode() => FeatureLevel == FeatureLevel.Full;
    }
}
