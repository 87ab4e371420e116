namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// Every node and relationship was removed at once.
    /// </summary>
    public sealed record ModelClearedEvent : ModelEventBase;
}
