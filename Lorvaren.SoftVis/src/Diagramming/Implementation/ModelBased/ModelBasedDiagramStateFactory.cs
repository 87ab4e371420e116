/*
 * Builds empty model-based diagram states from collaborators fixed at construction, so every
 * CreateEmpty call passes the same model state factory, feature provider, constraint provider and
 * property list to ModelBasedDiagramState.Empty.
 */
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Diagramming.Implementation.ModelBased
{
    /// <summary>
    /// Creates empty model-based diagram states with the given features, constraints and properties.
    /// </summary>
    public sealed class ModelBasedDiagramStateFactory : IDiagramStateFactory
    {
        private readonly IModelStateFactory _modelStateFactory;
        private readonly IDiagramFeatureProvider _diagramFeatureProvider;
        private readonly IGraphConstraintProvider _graphConstraintProvider;
        private readonly (string name, object value)[] _properties;

        /// <summary>
        /// The feature and constraint providers default to null and are passed on unchanged; when
        /// no properties are listed, params supplies an empty array.
        /// </summary>
        public ModelBasedDiagramStateFactory(IModelStateFactory modelStateFactory, IDiagramFeatureProvider diagramFeatureProvider = null,
            IGraphConstraintProvider graphConstraintProvider = null, params (string name, object value)[] properties)
        {
            _modelStateFactory = modelStateFactory;
            _diagramFeatureProvider = diagramFeatureProvider;
            _graphConstraintProvider = graphConstraintProvider;
            _properties = properties;
        }

        public IDiagramState CreateEmpty()
            => ModelBasedDiagramState.Empty(_modelStateFactory, _diagramFeatureProvider, _graphConstraintProvider, _properties);
    }
}
