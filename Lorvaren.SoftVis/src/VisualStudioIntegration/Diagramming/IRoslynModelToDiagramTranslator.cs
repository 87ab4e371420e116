/*
 * Declares how a Roslyn relationship becomes the labels shown at a diagram connector's target end;
 * RoslynDiagramShapeFactory uses it when it builds connector descriptors.
 */
using System.Collections.Generic;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// Translates Roslyn objects to diagram objects.
    /// </summary>
    public interface IRoslynModelToDiagramTranslator
    {
        /// <summary>
        /// For a non-association, the factory takes the whole result. For an association that has a
        /// relationship symbol, it calls Single on the result, so that case must yield exactly one
        /// label.
        /// </summary>
        IReadOnlyCollection<ConnectorEndLabel> GetConnectorTargetLabels(RoslynRelationship roslynRelationship);
    }
}
