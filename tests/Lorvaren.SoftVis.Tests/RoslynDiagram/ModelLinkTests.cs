/*
 * Tests the link between diagram nodes and model nodes through the full program in
 * RoslynDiagramHost. One test relies on the background search after an add to fill the model with
 * related symbols, then puts those on the diagram from the model; the other saves, edits the
 * source and loads, and checks that nodes are relinked to their symbols in the background while a
 * node whose symbol is gone stays unlinked. Both poll the document state with SpinWait for up to
 * 20 seconds, since the background work finishes at no point the test can await.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Services;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Commands;
using Xunit;

namespace Lorvaren.SoftVis.Tests.RoslynDiagram
{
    public class ModelLinkTests
    {
        [Fact]
        public async Task RelatedSymbolsOfAnAddedNode_AreOfferedAndAddedWithTheirConnectors()
        {
            // Keeper refers to Animal through a field and to Dog through List<Dog>, and both types
            // live in a second file.
            var host = await RoslynDiagramHost.StartAsync(
                ("/src/Keeper.cs", "using System.Collections.Generic; class Keeper { Animal Favourite; List<Dog> Dogs; }"),
                ("/src/Animals.cs", "class Animal { } class Dog : Animal { }"));
            host.SelectedFilePaths = new[] { "/src/Keeper.cs" };
            await host.ExecuteAsync("AddSelectedSolutionItemsToDiagramCommand");

            // The related symbols are found in the background; the diagram's model holds them when it is done.
            IReadOnlyCollection<ModelNodeId> animalAndDog = Array.Empty<ModelNodeId>();
            // The assignment inside the condition keeps the last list read, so the command below
            // gets the two IDs seen when the count reached 2.
            Assert.True(SpinWait.SpinUntil(() => (animalAndDog = host.Document.CurrentState.ModelState.Nodes
                .Where(i => i.Name == "Animal" || i.Name == "Dog").Select(i => i.Id).ToList()).Count == 2, TimeSpan.FromSeconds(20)));
            Assert.True(await host.ExecuteAsync("AddItemsToDiagramCommand", new AddItemsToDiagramCommandParameters(animalAndDog, new Point2D(0, 0))));

            Assert.Equal(new[] { "Animal", "Dog", "Keeper" }, host.NodeNames);
            // Each of Keeper's fields gives one association connector.
            Assert.Equal(new[] { "Keeper Association Animal", "Keeper Association Dog" }, host.Connectors);
        }

        [Fact]
        public async Task LoadedDiagram_IsLinkedToTheModel_SoThatAnAddFindsItsNodes_ANodeWhoseSymbolIsGoneStaysUnlinked()
        {
            var host = await RoslynDiagramHost.StartAsync(("/src/Dog.cs", "class Animal { }\ninterface IPet { }\nclass Dog : Animal, IPet { }"));
            host.Caret = ("/src/Dog.cs", 3, 7);
            await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand");
            // GetTempFileName creates an empty file, which the save overwrites.
            var path = Path.GetTempFileName();
            await ((DiagramDocumentService)host.Root.DiagramDocumentService).SaveDiagramAsync(AppDefaults.DiagramId, path);
            // IPet is removed from the source between the save and the load.
            host.EditSource("/src/Dog.cs", "class Animal { }\nclass Dog : Animal { }");
            await host.Root.DiagramDocumentService.LoadDiagramAsync(AppDefaults.DiagramId, path);
            File.Delete(path);

            // The loaded nodes get their symbols back in the background; IPet's is gone.
            bool IsLinked(string name) => host.Document.CurrentState.GetModelNodeIds(host.Diagram.Nodes.Single(i => i.Name == name).Id).Count() == 1;
            // An empty task monitor means the background relinking has finished, so IPet's state
            // is final when it is checked below.
            Assert.True(SpinWait.SpinUntil(() => IsLinked("Animal") && IsLinked("Dog") && host.Root.TaskMonitor.Tasks.Count == 0, TimeSpan.FromSeconds(20)));
            host.Caret = ("/src/Dog.cs", 2, 7);
            Assert.True(await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand"));

            // Still three nodes: the add found the loaded Animal and Dog nodes through their model
            // links rather than adding copies.
            Assert.Equal(new[] { "Animal", "Dog", "IPet" }, host.NodeNames);
            Assert.True(IsLinked("Animal") && IsLinked("Dog"));
            // IPet's diagram node survived the load but has no model node.
            Assert.False(host.Document.CurrentState.GetModelNodeIds(host.Diagram.Nodes.Single(i => i.Name == "IPet").Id).Any());
        }
    }
}
