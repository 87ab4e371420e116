/*
 * Tests the Roslyn-based model on its own and through the whole program. The nested RoslynModel
 * joins the translator, ID factory, symbol factory, model entity and extender over an in-memory
 * solution, and its ExtendAsync adds one symbol as a node and returns the relationships found from
 * it as sorted strings, so each test can compare against literal lists. Every call on one
 * RoslynModel extends the same entity, so earlier results in a test stay in its state. The later
 * tests start the full program through RoslynDiagramHost instead, with StartWithShapeAddedAsync
 * putting Shape and its hierarchy on the diagram and waiting until background search has also
 * brought Item into the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.Modeling.Implementation;
using Lorvaren.SoftVis.Tests.RoslynDiagram;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV1;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV2;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Xunit;
using static Lorvaren.SoftVis.Modeling.Definition.CommonDirectedRelationshipTypes;
using static Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.DirectedRelationshipTypes;

namespace Lorvaren.SoftVis.Tests.Roslyn
{
    public class RoslynModelTests
    {
        private const string Source = @"
namespace N
{
    public interface IShape { }
    public class Base { }
    public class Item { }
    public class Shape : Base, IShape
    {
        public Item Item { get; set; }
        public System.Collections.Generic.List<Item> Items;
        public void Draw(int times) { }
    }
    public class Circle : Shape { }
}";

        [Fact]
        public async Task RelatedSymbols_OfAType_EachKindFoundOnce()
        {
            var model = new RoslynModel(Source);

            // Results are sorted by their text, which puts Implementation before Inheritance.
            Assert.Equal(new[] { "Shape -Implementation-> IShape", "Shape -Inheritance-> Base" }, await model.ExtendAsync("Shape", BaseType));
            // Subtype is the reverse direction: asked from Shape, it returns Circle's inheritance
            // with Circle as the source.
            Assert.Equal(new[] { "Circle -Inheritance-> Shape" }, await model.ExtendAsync("Shape", Subtype));
            // The property Item and the field Items are member symbols, distinct from the class
            // Item.
            Assert.Equal(new[] { "Shape -Containment-> Draw", "Shape -Containment-> Item", "Shape -Containment-> Items" },
                await model.ExtendAsync("Shape", Contained));
            // Item and Items both lead to the class Item, Items through List<Item>, so two Roslyn
            // relationships come back, told apart only by their via part.
            Assert.Equal(new[] { "Shape -Association-> Item via Item", "Shape -Association-> Item via Items" },
                await model.ExtendAsync("Shape", AssociatedType));
            // Asked from IShape, this is the same Implementation relationship already found from
            // Shape in the first assertion.
            Assert.Equal(new[] { "Shape -Implementation-> IShape" }, await model.ExtendAsync("IShape", Subtype));
            // AssociatingType from Item finds the same two associations that AssociatedType found
            // from Shape.
            Assert.Equal(new[] { "Shape -Association-> Item via Item", "Shape -Association-> Item via Items" },
                await model.ExtendAsync("Item", AssociatingType));

            // The two associations between Shape and Item are one model relationship.
            var state = model.Entity.CurrentState;
            // Seven model relationships after the six extends: Shape to IShape once though reached
            // twice, Shape to Base and Circle to Shape as Inheritance, three Containment, and a
            // single Association covering both Item and Items.
            Assert.Equal(new[] { "Association", "Containment", "Containment", "Containment", "Implementation", "Inheritance", "Inheritance" },
                state.Relationships.Select(i => i.Stereotype).OrderBy(i => i));
            // The eight nodes are Shape, IShape, Base, Circle, Draw, the property Item, the field
            // Items and the class Item.
            Assert.Equal(8, state.NodeCount);
        }

        [Fact]
        public async Task RelatedSymbols_OfAnAssembly_AreOnlyTheAssembliesThatReferenceIt()
        {
            // The second project, App, references Lib and derives its one class from Lib's Shape.
            var model = new RoslynModel(Source, referencingSource: "namespace M { public class Picture : N.Shape { } }");
            // A source type's ContainingAssembly is the assembly of its project, here Lib.
            var library = model.GetType("Shape").ContainingAssembly;

            // The relationship points from the referencing assembly, App, to Lib, and no other
            // assembly is found.
            Assert.Equal(new[] { "App -AssemblyReference-> Lib" }, await model.ExtendAsync(library, ReferencingAssembly));
        }

        /// <summary>
        /// Two model nodes are given the same Roslyn symbol in turn; the symbol ends up bound only
        /// to the second, so removing the second leaves neither the first node nor the symbol ID
        /// mapped.
        /// </summary>
        [Fact]
        public void ASymbolSetOnASecondNode_LeavesTheFirstNode_SoThatRemovingTheSecondLeavesNoneWithIt()
        {
            var model = new RoslynModel(Source);
            // The symbol is created once and reused, so both nodes carry the same symbol ID.
            var symbol = model.SymbolFactory.Create(model.GetType("Shape"), model.Solution);
            var (first, second) = (ModelNodeId.Create(), ModelNodeId.Create());
            // State methods return new states, so each result is assigned back; the casts are
            // needed because AddNode and RemoveNode are typed on a more general state.
            var state = (IRoslynModelState)model.Entity.CurrentState.AddNode(new ModelNode(first, "Shape", "Class", symbol));
            state = ((IRoslynModelState)state.AddNode(new ModelNode(second, "Shape", "Class", symbol))).SetRoslynSymbol(first, symbol);

            // Binding the symbol to second takes it off first, before second is removed.
            state = (IRoslynModelState)state.SetRoslynSymbol(second, symbol).RemoveNode(second);

            // The first node no longer has a symbol, although it was bound to it explicitly.
            Assert.False(state.TryGetRoslynSymbolByModelNodeId(first).HasValue);
            // With second gone, the symbol ID maps to no node at all.
            Assert.False(state.TryGetModelNodeIdByRoslynSymbolId(symbol.Id).HasValue);
        }

        /// <summary>
        /// IDs of both versions are made for a method, a type and a namespace, and each must
        /// resolve in the solution back to the original symbol.
        /// </summary>
        [Fact]
        public async Task SymbolIds_V1AndV2_ResolveBackToTheSameSymbol()
        {
            var model = new RoslynModel(Source);
            var drawMethod = model.GetType("Shape").GetMembers("Draw").Single();
            var symbolFinder = new RoslynSymbolFinder(model.SymbolFactory, model.IdFactory, model.Translator);

            foreach (var symbol in new[] { drawMethod, model.GetType("Shape"), drawMethod.ContainingNamespace })
            {
                // V1 IDs come from a static helper, V2 IDs from the factory that shares the
                // model's translator.
                var v1Id = RoslynSymbolHelper.CreateSymbolId(symbol);
                var v2Id = model.IdFactory.Create(symbol);
                // Parsing a V1 ID's text and printing it again must give the same text.
                Assert.Equal(v1Id.ToString(), RoslynSymbolIdParserV1.Parse(v1Id.ToString()).ToString());
                // Each ID reports its own version number.
                Assert.Equal((1, 2), (v1Id.GetVersion(), v2Id.GetVersion()));

                // The same finder accepts either version.
                var fromV1 = await symbolFinder.TryGetRoslynSymbolByIdAsync(v1Id, model.Solution);
                var fromV2 = await symbolFinder.TryGetRoslynSymbolByIdAsync(v2Id, model.Solution);
                // Compared with SymbolEqualityComparer.Default, as a resolved symbol need not be
                // the same object as the one the ID came from.
                Assert.True(SymbolEqualityComparer.Default.Equals(symbol, fromV1.Value.NativeSymbol));
                Assert.True(SymbolEqualityComparer.Default.Equals(symbol, fromV2.Value.NativeSymbol));
            }
        }

        /// <summary>
        /// After Shape's hierarchy is on the diagram, the source loses Shape's base class and the
        /// whole of Circle, and running the add again has the model follow the source while the
        /// diagram keeps its nodes.
        /// </summary>
        [Fact]
        public async Task Updater_OnAnAddOfNodesAlreadyOnTheDiagram_RemovesADeletedType_AndARelationshipGoneFromTheSource()
        {
            var host = await StartWithShapeAddedAsync();
            // ToList takes the IDs now, before the update changes the document.
            var nodeIds = host.Diagram.NodeIds.ToList();

            // "Shape : Base, IShape" becomes "Shape : IShape", and Circle's declaration is removed
            // entirely.
            host.EditSource("/src/Source.cs", Source.Replace("Shape : Base,", "Shape :").Replace("public class Circle : Shape { }", ""));
            Assert.True(await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand"));

            var model = host.Model;
            var relationships = model.Relationships.Select(i => $"{model.GetNode(i.Source).Name} {i.Stereotype} {model.GetNode(i.Target).Name}").ToList();
            // The diagram keeps exactly the same node IDs in the same order, Circle's included.
            Assert.Equal(nodeIds, host.Diagram.NodeIds);
            // Intersect restricts the check to the hierarchy's names; Circle is gone from the
            // model, while Base, still declared in the source, stays.
            Assert.Equal(new[] { "Base", "IShape", "Shape" }, model.Nodes.Select(i => i.Name).Intersect(new[] { "Base", "Circle", "IShape", "Shape" }).OrderBy(i => i));
            // The interface link is still in the source, so its relationship stays.
            Assert.Contains("Shape Implementation IShape", relationships);
            Assert.DoesNotContain("Shape Inheritance Base", relationships);
        }

        [Fact]
        public async Task ClearModel_EmptiesTheModel()
        {
            var host = await StartWithShapeAddedAsync();

            // A true result means the command was enabled and reported success.
            Assert.True(await host.ExecuteAsync("ClearModelCommand"));

            Assert.True(host.Model.IsEmpty);
        }

        /// <summary>
        /// The program started on the source, with Shape added from the caret with its base and derived types.
        /// </summary>
        private static async Task<RoslynDiagramHost> StartWithShapeAddedAsync()
        {
            var host = await RoslynDiagramHost.StartAsync(("/src/Source.cs", Source));
            host.Caret = ("/src/Source.cs", 7, 18);
            // The hierarchy command adds Shape with Base, IShape and the derived Circle.
            await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand");
            // The related symbols (e.g. Item) are found in the background; the diagram's model holds them when it is done.
            Assert.True(SpinWait.SpinUntil(() => host.Document.CurrentState.ModelState.Nodes.Any(i => i.Name == "Item"), TimeSpan.FromSeconds(20)));
            return host;
        }

        /// <summary>
        /// The Roslyn model's parts as the composition root joins them, over a one-project workspace of C# source.
        /// </summary>
        private sealed class RoslynModel
        {
            /// <summary>
            /// Roslyn solutions are immutable, and the document and project adds in the constructor
            /// do not update the workspace, so this snapshot is what every lookup uses.
            /// </summary>
            public Solution Solution { get; }
            /// <summary>
            /// The same translator instance is passed to the ID factory, the symbol finder and the
            /// comparer provider.
            /// </summary>
            public RoslynSymbolToModelTranslator Translator { get; } = new RoslynSymbolToModelTranslator { ExcludeTrivialTypes = true };
            public RoslynSymbolIdFactoryV2 IdFactory { get; }
            public RoslynSymbolFactory SymbolFactory { get; }
            public RoslynModelEntity Entity { get; }
            public RoslynModelExtender Extender { get; }

            /// <summary>
            /// Builds project Lib with a reference to the core library and one document, and
            /// optionally a second project App that references Lib.
            /// </summary>
            public RoslynModel(string source, string referencingSource = null)
            {
                var workspace = new AdhocWorkspace();
                // The core library is taken from the running assembly of System.Object, so types
                // such as List<T> resolve.
                var corlib = MetadataReference.CreateFromFile(typeof(object).Assembly.Location);
                var project = workspace.AddProject("Lib", LanguageNames.CSharp).AddMetadataReference(corlib);
                var document = project.AddDocument("Source.cs", SourceText.From(source));
                // The solution is taken from the new document, since the project object from
                // AddProject does not include it.
                Solution = document.Project.Solution;
                // A second project, App, that references Lib.
                if (referencingSource != null)
                    Solution = Solution.AddProject("App", "App", LanguageNames.CSharp).AddMetadataReference(corlib)
                        .AddProjectReference(new ProjectReference(project.Id)).AddDocument("App.cs", SourceText.From(referencingSource)).Project.Solution;

                // The ID factory is made first, as the symbol factory and the comparer provider
                // take it.
                IdFactory = new RoslynSymbolIdFactoryV2(Translator);
                SymbolFactory = new RoslynSymbolFactory(IdFactory);
                Entity = new RoslynModelEntity(new RoslynModelStateFactory(new RoslynModelConstraintProvider()));
                // The extender writes into the same Entity that the tests read from.
                Extender = new RoslynModelExtender(Entity, new RoslynRelationshipFinder(new RelatedRoslynSymbolFinder(SymbolFactory, Translator,
                    new IdBasedSymbolEqualityComparerProvider(IdFactory, Translator), new ReferencingSymbolFinder())));
            }

            /// <summary>
            /// Looks the name up as a metadata name in namespace N in the first project's
            /// compilation, blocking on it through Result; GetTypeByMetadataName gives null for a
            /// name it does not know.
            /// </summary>
            public INamedTypeSymbol GetType(string name)
                => Solution.Projects.First().GetCompilationAsync().Result.GetTypeByMetadataName("N." + name);

            public Task<IReadOnlyList<string>> ExtendAsync(string typeName, DirectedRelationshipType directedRelationshipType)
                => ExtendAsync(GetType(typeName), directedRelationshipType);

            public async Task<IReadOnlyList<string>> ExtendAsync(ISymbol symbol, DirectedRelationshipType directedRelationshipType)
            {
                // The symbol is first added to the entity as a node, and Value takes the resulting
                // node ID from which the extender starts.
                var nodeId = Entity.TryAddOrUpdateRoslynSymbol(SymbolFactory.Create(symbol, Solution)).Value;
                var relationships = new List<RoslynRelationship>();
                // Relationships stream in as the extender finds them; the list is only complete
                // when the stream ends.
                await foreach (var relationship in Extender.ExtendModelNodeWithRelatedNodesAsync(nodeId, Entity.CurrentState, Solution, directedRelationshipType))
                    relationships.Add(relationship);
                // Sorting makes the result independent of the order in which relationships were
                // found.
                return relationships.Select(Describe).OrderBy(i => i).ToList();
            }

            /// <summary>
            /// Maps each model relationship to its Roslyn relationships and cuts off the via part,
            /// so for example the associations via Item and via Items both become "Shape
            /// -Association-&gt; Item" and Distinct keeps one.
            /// </summary>
            public IReadOnlyList<string> GetRelationships()
                => Entity.CurrentState.Relationships
                    .SelectMany(i => Entity.CurrentState.TryGetRoslynRelationshipsByModelRelationshipId(i.Id))
                    .Select(i => Describe(i).Split(new[] { " via " }, StringSplitOptions.None)[0])
                    .Distinct().OrderBy(i => i).ToList();

            /// <summary>
            /// Formats a relationship as, for example, "Shape -Association-&gt; Item via Items",
            /// adding the via part only when the relationship has a symbol of its own.
            /// </summary>
            private static string Describe(RoslynRelationship relationship)
                => $"{relationship.SourceSymbol.NativeSymbol.Name} -{relationship.Stereotype}-> {relationship.TargetSymbol.NativeSymbol.Name}"
                   + (relationship.RelationshipSymbol == null ? "" : $" via {relationship.RelationshipSymbol.NativeSymbol.Name}");
        }
    }
}
