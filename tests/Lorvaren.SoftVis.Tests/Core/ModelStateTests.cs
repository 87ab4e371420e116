using System;
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.Modeling.Implementation;
using Lorvaren.SoftVis.Modeling.Shared;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Core
{
    public class ModelStateTests
    {
        private static ModelNode Node(string name, string stereotype = "Class") => new ModelNode(ModelNodeId.Create(), name, stereotype);

        private static ModelRelationship Relationship(IModelNode source, IModelNode target, string stereotype)
            => new ModelRelationship(ModelRelationshipId.Create(), source.Id, target.Id, stereotype);

        [Fact]
        public void Mutators_ReturnNewStates_RaiseEventsOnTheOldOne_AndRemovingANodeRemovesItsRelationships()
        {
            var a = Node("A");
            var b = Node("B");
            var aToB = Relationship(a, b, "Association");
            var withNodes = ModelState.Empty().AddNode(a).AddNode(b);
            var withRelationship = withNodes.AddRelationship(aToB);

            var renamed = withRelationship.UpdateNode(a with { Name = "A2" });
            Assert.Equal("A", withRelationship.GetNode(a.Id).Name);
            Assert.Equal("A2", renamed.GetNode(a.Id).Name);

            var events = new List<ModelItemEventBase>();
            ((IModelStateChangeEventsProvider)renamed).ModelChanged += events.Add;
            var withoutA = renamed.RemoveNode(a.Id);

            Assert.Equal(new[] { typeof(ModelRelationshipRemovedEvent), typeof(ModelNodeRemovedEvent) }, events.Select(i => i.GetType()));
            Assert.Equal(1, withoutA.NodeCount);
            Assert.Equal(0, withoutA.RelationshipCount);
            Assert.Empty(withoutA.GetRelationships(b.Id));
            Assert.Equal(1, renamed.RelationshipCount);
            Assert.Same(withoutA, withoutA.RemoveNode(a.Id));
            Assert.True(withoutA.RemoveNode(b.Id).IsEmpty);
        }

        [Fact]
        public void AddRelationship_WithAMissingEnd_Throws()
        {
            var a = Node("A");
            var state = ModelState.Empty().AddNode(a);

            Assert.Throws<InvalidOperationException>(() => state.AddRelationship(Relationship(a, Node("Missing"), "Association")));
            Assert.Throws<InvalidOperationException>(() => state.AddNode(Node("Child"), ModelNodeId.Create()));
        }

        [Fact]
        public void RoslynConstraints_LeaveOutARelationshipTheyDoNotAllow()
        {
            var @class = Node("C");
            var @interface = Node("I", "Interface");
            var state = ModelState.Empty(new RoslynModelConstraintProvider()).AddNode(@class).AddNode(@interface);

            var refused = state.AddRelationship(Relationship(@class, @interface, "Inheritance"));
            var allowed = state.AddRelationship(Relationship(@class, @interface, "Implementation"));

            Assert.Same(state, refused);
            Assert.Equal(1, allowed.RelationshipCount);
        }

        [Fact]
        public void GetRelatedNodes_FollowsTheDirection_AndRecursesOnRequest()
        {
            var ns = Node("N", "Namespace");
            var outer = Node("Outer");
            var inner = Node("Inner");
            var other = Node("Other");
            var state = ModelState.Empty()
                .AddNode(ns).AddNode(outer, ns.Id).AddNode(inner, outer.Id).AddNode(other)
                .AddRelationship(Relationship(inner, other, "Association"));

            string Names(IEnumerable<IModelNode> nodes) => string.Join(",", nodes.Select(i => i.Name).OrderBy(i => i));

            Assert.Equal("Outer", Names(state.GetRelatedNodes(inner.Id, CommonDirectedRelationshipTypes.Container)));
            Assert.Equal("N,Outer", Names(state.GetRelatedNodes(inner.Id, CommonDirectedRelationshipTypes.Container, recursive: true)));
            Assert.Equal("Inner,Outer", Names(state.GetRelatedNodes(ns.Id, CommonDirectedRelationshipTypes.Contained, recursive: true)));
            Assert.Equal("Other", Names(state.GetRelatedNodes(inner.Id, new DirectedRelationshipType("Association", EdgeDirection.Out))));
            Assert.Empty(state.GetRelatedNodes(inner.Id, new DirectedRelationshipType("Association", EdgeDirection.In)));
            Assert.Equal("Other,Outer", Names(state.GetRelatedNodes(inner.Id)));
        }
    }
}
