using System;
using Lorvaren.SoftVis.Modeling.Shared;

namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// A model state raises ModelChanged on itself for each change that a mutator makes on the way to the new state.
    /// </summary>
    public interface IModelStateChangeEventsProvider
    {
        event Action<ModelItemEventBase> ModelChanged;
    }
}
