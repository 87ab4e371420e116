using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.Events;
using Lorvaren.SoftVis.Geometry;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Diagram
{
    public class DiagramEntityTests
    {
        [Fact]
        public void AddingModelNodes_ShowsTheirRelationship_AndRemovingANodeRemovesItsConnectorFirst()
        {
            var diagram = new TestDiagram();
            var baseClass = diagram.AddModelNode("Base");
            var derivedClass = diagram.AddModelNode("Derived");
            diagram.AddModelRelationship(derivedClass, baseClass);
            var baseNodeId = diagram.AddToDiagram(baseClass);
            diagram.AddToDiagram(derivedClass);

            var connector = Assert.Single(diagram.Entity.CurrentState.Connectors);
            Assert.Equal(baseNodeId, connector.TargetId);
            Assert.False(diagram.Entity.TryAddOrUpdateModelNode(baseClass).Value.IsAddedNow);

            var batches = new List<DiagramEventBatch>();
            diagram.Entity.StateChanged += batches.Add;
            diagram.Entity.RemoveNode(baseNodeId);

            var batch = Assert.Single(batches);
            Assert.Equal(new[] { typeof(DiagramConnectorRemovedEvent), typeof(DiagramNodeRemovedEvent) }, batch.Events.Select(i => i.GetType()));
            Assert.Empty(batch.NewState.Connectors);
            Assert.False(diagram.Entity.CurrentState.ContainsModelNode(baseClass));
        }

        [Fact]
        public void ApplyLayout_DropsAPositionWhoseTokenIsStale()
        {
            var diagram = new TestDiagram();
            var nodeId = diagram.AddToDiagram(diagram.AddModelNode("A"));
            var tokens = new List<int>();
            diagram.Entity.StateChanged += batch => tokens.AddRange(batch.Events.OfType<DiagramNodeAbsoluteTopLeftChangedEvent>().Select(i => i.ConcurrencyToken));

            diagram.Entity.UpdateNodeAbsoluteTopLeft(nodeId, new Point2D(10, 10), DiagramNodeChangeReason.UserInput);
            var layoutToken = tokens.Last();
            diagram.Entity.ApplyLayout(LayoutOf(nodeId, new Point2D(20, 20), layoutToken));
            Assert.Equal(new Point2D(20, 20), diagram.Entity.CurrentState.GetNode(nodeId).AbsoluteTopLeft);

            diagram.Entity.UpdateNodeAbsoluteTopLeft(nodeId, new Point2D(30, 30), DiagramNodeChangeReason.UserInput);
            diagram.Entity.ApplyLayout(LayoutOf(nodeId, new Point2D(40, 40), layoutToken));
            Assert.Equal(new Point2D(30, 30), diagram.Entity.CurrentState.GetNode(nodeId).AbsoluteTopLeft);
        }

        private static DiagramLayoutInfo LayoutOf(DiagramNodeId nodeId, Point2D topLeft, int positionConcurrencyToken)
        {
            var layoutInfo = new DiagramLayoutInfo();
            layoutInfo.AddNode(nodeId, new Rect2D(topLeft, new Size2D(100, 50)), positionConcurrencyToken);
            return layoutInfo;
        }

        [Fact]
        public void UpdatePreferredHeaderSize_ArrangesANonGroupNodeToItsHeader_WithTheTopLeftKept()
        {
            var diagram = new TestDiagram();
            var nodeId = diagram.AddToDiagram(diagram.AddModelNode("A"));
            var topLeft = diagram.Entity.CurrentState.GetNode(nodeId).AbsoluteTopLeft;

            diagram.Entity.UpdatePreferredHeaderSize(nodeId, new Size2D(150, 30));

            var node = diagram.Entity.CurrentState.GetNode(nodeId);
            Assert.Equal(new Rect2D(topLeft, new Size2D(150, 30)), node.AbsoluteRect);
            Assert.Equal(new Size2D(150, 30), node.HeaderSize);
        }

        [Fact]
        public void Squash_KeepsTheLastDragOfANode_AndTheLastState()
        {
            var diagram = new TestDiagram();
            var nodeId = diagram.AddToDiagram(diagram.AddModelNode("A"));
            var batches = new List<DiagramEventBatch>();
            diagram.Entity.StateChanged += batches.Add;

            diagram.Entity.DragNodeTo(nodeId, new Point2D(100, 100), isFinished: false);
            diagram.Entity.DragNodeTo(nodeId, new Point2D(200, 200));

            var squashed = batches.Squash().Value;
            Assert.Same(batches.Last().NewState, squashed.NewState);
            var drag = Assert.Single(squashed.Events.OfType<DiagramNodeDraggedEvent>());
            Assert.Equal(new Point2D(200, 200), drag.NewCenter);
            Assert.Single(squashed.Events.OfType<DiagramNodeDragFinishedEvent>());
            Assert.Equal(DiagramShapeLayoutMode.Automatic, diagram.Entity.CurrentState.GetNode(nodeId).LayoutMode);
        }
    }
}
