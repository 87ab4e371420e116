using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Commands;
using Xunit;

namespace Lorvaren.SoftVis.Tests.RoslynDiagram
{
    public class ModelLinkTests
    {
        [Fact]
        public async Task RelatedSymbolsOfAnAddedNode_AreOfferedAndAddedWithTheirConnectors()
        {
            var host = await RoslynDiagramHost.StartAsync(
                ("/src/Keeper.cs", "using System.Collections.Generic; class Keeper { Animal Favourite; List<Dog> Dogs; }"),
                ("/src/Animals.cs", "class Animal { } class Dog : Animal { }"));
            host.SelectedFilePaths = new[] { "/src/Keeper.cs" };
            await host.ExecuteAsync("AddSelectedSolutionItemsToDiagramCommand");

            // The related symbols are found in the background; the diagram's model holds them when it is done.
            IReadOnlyCollection<ModelNodeId> animalAndDog = Array.Empty<ModelNodeId>();
            Assert.True(SpinWait.SpinUntil(() => (animalAndDog = host.Document.CurrentState.ModelState.Nodes
                .Where(i => i.Name == "Animal" || i.Name == "Dog").Select(i => i.Id).ToList()).Count == 2, TimeSpan.FromSeconds(20)));
            Assert.True(await host.ExecuteAsync("AddItemsToDiagramCommand", new AddItemsToDiagramCommandParameters(animalAndDog, new Point2D(0, 0))));

            Assert.Equal(new[] { "Animal", "Dog", "Keeper" }, host.NodeNames);
            Assert.Equal(new[] { "Keeper Association Animal", "Keeper Association Dog" }, host.Connectors);
        }
    }
}
