namespace Lorvaren.SoftVis.Modeling.Shared
{
    /// <summary>
    /// Base of everything a model state reports through ModelChanged.
    /// </summary>
    public abstract record ModelItemEventBase;
}
