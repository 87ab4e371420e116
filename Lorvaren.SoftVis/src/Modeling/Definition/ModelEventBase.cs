using Lorvaren.SoftVis.Modeling.Shared;

namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// Base of the events that tell of a change in the model.
    /// </summary>
    public abstract record ModelEventBase : ModelItemEventBase;
}
