/*
 * Holds the solution item specifications to add to a diagram, together with the initial node
 * center point.
 */
using Lorvaren.SoftVis.Geometry;
using System.Collections.Generic;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    public sealed record AddSolutionItemsToDiagramCommandParameters(
        IReadOnlyCollection<SolutionItemSpecification> SolutionItemSpecifications,
        Point2D InitialNodeCenter);
}
