using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.SoftVis.Modeling.Definition;
using JetBrains.Annotations;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Creates data structures that are used to store the state of the Roslyn model.
    /// </summary>
    [UsedImplicitly]
    public sealed class RoslynModelStateFactory : IModelStateFactory
    {
        private readonly IGraphConstraintProvider _graphConstraintProvider;

        /// <summary>
        /// The provider is optional. Without one, null is passed to RoslynModelState.Empty, so
        /// every state this factory creates gets the same provider or none.
        /// </summary>
        public RoslynModelStateFactory(IGraphConstraintProvider graphConstraintProvider = null)
        {
            _graphConstraintProvider = graphConstraintProvider;
        }

        public IModelState Create()
        {
            return RoslynModelState.Empty(_graphConstraintProvider);
        }
    }
}
