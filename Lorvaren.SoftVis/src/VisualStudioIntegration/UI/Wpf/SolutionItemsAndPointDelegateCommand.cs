using System;
using System.Collections.Generic;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf
{
    /// <summary>
    /// A command whose parameter is a set of solution items with a point of the diagram, e.g. the
    /// items dropped on the diagram and where they were dropped.
    /// </summary>
    public sealed class SolutionItemsAndPointDelegateCommand
        : DelegateCommand<(IReadOnlyCollection<SolutionItemSpecification> SolutionItemSpecifications, Point2D Point)>
    {
        public SolutionItemsAndPointDelegateCommand(Action<IReadOnlyCollection<SolutionItemSpecification>, Point2D> execute)
            : base(i => execute(i.SolutionItemSpecifications, i.Point))
        {
        }
    }
}
