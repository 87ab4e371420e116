namespace Lorvaren.SoftVis.Diagramming
{
    /// <summary>
    /// How much of the product is available: all of it only while licensed.
    /// </summary>
    public enum FeatureLevel
    {
        Limited,
        Full
    }
}
