/*
 * Tests the diagram commands through the full program, each test starting RoslynDiagramHost over
 * the same two files, one with a three-level class chain and one with a namespace holding a class
 * and an interface. Commands run through the host's ExecuteAsync, which gives false for a disabled
 * command, so a true result also shows the command was enabled. Nodes and connectors are compared
 * as the host's sorted strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.VisualStudioIntegration;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Commands;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Services;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Xunit;

namespace Lorvaren.SoftVis.Tests.RoslynDiagram
{
    public class RoslynDiagramCommandTests
    {
        private const string Shapes = @"namespace Sample
{
    public abstract class Shape { }
    public class Polygon : Shape { }
    public class Square : Polygon { }
}";

        private const string Tools = @"namespace Tools
{
    public class Ruler { }
    public interface IPen { }
}";

        private static Task<RoslynDiagramHost> StartAsync()
            => RoslynDiagramHost.StartAsync(("/src/Shapes.cs", Shapes), ("/src/Tools.cs", Tools));

        [Fact]
        public async Task CaretSymbol_IsAddedWithItsBaseAndDerivedTypes()
        {
            var host = await StartAsync();
            host.Caret = ("/src/Shapes.cs", 4, 18);

            Assert.True(await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand"));

            // The hierarchy brings Polygon's base Shape and its derived Square.
            Assert.Equal(new[] { "Polygon", "Shape", "Square" }, host.NodeNames);
            Assert.Equal(new[] { "Polygon Inheritance Shape", "Square Inheritance Polygon" }, host.Connectors);
            // A node added from a type symbol carries a Roslyn type descriptor as its payload.
            Assert.IsType<RoslynTypeDiagramNodeDescriptor>(host.Diagram.Nodes.First().Payload);
        }

        [Fact]
        public async Task SelectedFile_HasItsTypesAdded()
        {
            var host = await StartAsync();
            host.SelectedFilePaths = new[] { "/src/Tools.cs" };

            Assert.True(await host.ExecuteAsync("AddSelectedSolutionItemsToDiagramCommand"));

            // The namespace Tools is a node too, beside the file's two types.
            Assert.Equal(new[] { "IPen", "Ruler", "Tools" }, host.NodeNames);
        }

        [Fact]
        public async Task DroppedFile_HasItsTypesAddedAtTheDropPoint()
        {
            var host = await StartAsync();
            var dropPoint = new Point2D(500, 300);
            // Stopped, so that the layout moves no node from where the drop put it.
            await host.Document.StopAsync();

            Assert.True(await host.ExecuteAsync("AddSolutionItemsToDiagramCommand", new AddSolutionItemsToDiagramCommandParameters(
                new[] { new SolutionItemSpecification(SolutionItemSpecificationType.PhysicalFile, "/src/Tools.cs") }, dropPoint)));

            // The first node is centred on the drop point, the others around it (by at most 30 along each axis).
            var offsets = host.Diagram.Nodes.Select(i => i.AbsoluteRect.Center - dropPoint).ToList();
            Assert.Equal(3, offsets.Count);
            Assert.Contains(new Vector2D(0, 0), offsets);
            // The bound of 30 holds along each axis separately, not as a distance.
            Assert.All(offsets, i => Assert.True(Math.Abs(i.Dx) <= 30 && Math.Abs(i.Dy) <= 30));
        }

        [Fact]
        public async Task ModelItems_AreAddedAndSelected()
        {
            var host = await StartAsync();
            host.Caret = ("/src/Shapes.cs", 4, 18);
            await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand");
            var square = host.Diagram.Nodes.Single(i => i.Name == "Square");
            // Single assumes the diagram node is linked to exactly one model node.
            var squareModelNodeId = host.Document.CurrentState.GetModelNodeIds(square.Id).Single();
            // Only the diagram node goes; the model node stays and is added back from the model
            // below.
            host.Document.Entity.RemoveNode(square.Id);

            Assert.True(await host.ExecuteAsync("AddItemsToDiagramCommand", new AddItemsToDiagramCommandParameters(
                new[] { squareModelNodeId }, new Point2D(0, 0))));

            var newSquare = host.Diagram.Nodes.Single(i => i.Name == "Square");
            // SelectedNodeIds gathers every SelectNodes call since start, so this also shows that
            // nothing else was selected before.
            Assert.Equal(new[] { newSquare.Id }, host.SelectedNodeIds);
            // The connector to Polygon is restored along with the node.
            Assert.Contains("Square Inheritance Polygon", host.Connectors);
        }

        [Fact]
        public async Task RoslynDiagram_RoundTripsThroughSaveAndLoad()
        {
            var host = await StartAsync();
            host.Caret = ("/src/Shapes.cs", 4, 18);
            await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand");
            // Stopped, so that the layout moves no node between the snapshot and the save.
            await host.Root.DiagramDocumentService.TryGetById(AppDefaults.DiagramId).Value.StopAsync();
            // saved holds the state read here, and the comparison below relies on it staying as it
            // was through the reset and the load.
            var saved = host.Diagram;
            var path = Path.GetTempFileName();

            await ((DiagramDocumentService)host.Root.DiagramDocumentService).SaveDiagramAsync(AppDefaults.DiagramId, path);
            await host.Root.DiagramDocumentService.ResetDiagramAsync(AppDefaults.DiagramId);
            // The diagram is empty before loading, so whatever appears afterwards comes from the
            // file.
            Assert.True(host.Diagram.IsEmpty);
            await host.Root.DiagramDocumentService.LoadDiagramAsync(AppDefaults.DiagramId, path);
            File.Delete(path);

            Assert.Equal(saved.Nodes.OrderBy(i => i.Id), host.Diagram.Nodes.OrderBy(i => i.Id));
            // Connectors are compared by their IDs, ends, stereotype and the payload's Roslyn
            // connector ID rather than as whole objects.
            Assert.Equal(saved.Connectors.Select(i => (i.Id, i.SourceId, i.TargetId, i.Stereotype, ((IRoslynDiagramConnectorDescriptor)i.Payload).RoslynConnectorId)).OrderBy(i => i.Id),
                host.Diagram.Connectors.Select(i => (i.Id, i.SourceId, i.TargetId, i.Stereotype, ((IRoslynDiagramConnectorDescriptor)i.Payload).RoslynConnectorId)).OrderBy(i => i.Id));
        }
    }
}
