using System;
using System.Collections.Generic;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf
{
    /// <summary>
    /// A command whose parameter is a set of solution items and a point of the diagram, e.g. items dropped from
    /// Solution Explorer and the drop position.
    /// </summary>
    public sealed class SolutionItemsAndPointDelegateCommand : DelegateCommand<(IReadOnlyCollection<SolutionItemSpecification>, Point2D)>
    {
        public SolutionItemsAndPointDelegateCommand(Action<IReadOnlyCollection<SolutionItemSpecification>, Point2D> execute)
            : base(i => execute(i.Item1, i.Item2))
        {
        }

        public void Execute(IReadOnlyCollection<SolutionItemSpecification> solutionItems, Point2D point) => Execute((solutionItems, point));
    }
}
