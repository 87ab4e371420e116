using System.IO;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Tests.RoslynDiagram;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Services;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Diagram
{
    public class ClearDiagramCommandTests
    {
        [Fact]
        public async Task ClearDiagram_AsksOnlyBeforeLosingUnsavedChanges_AndThenResetsTheDiagram()
        {
            var host = await RoslynDiagramHost.StartAsync(("/src/Shapes.cs", "public class Shape { }"));
            host.Caret = ("/src/Shapes.cs", 1, 14);
            await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand");
            Assert.True(host.Document.IsDirty);

            Assert.False(await host.ExecuteAsync("ClearDiagramCommand"));
            Assert.Equal(new[] { "Shape" }, host.NodeNames);

            host.ConfirmationAnswer = true;
            Assert.True(await host.ExecuteAsync("ClearDiagramCommand"));
            Assert.True(host.Document.IsInInitialState);
            Assert.False(host.Document.IsDirty);
            Assert.Equal(2, host.ConfirmationCount);

            await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand");
            var path = Path.GetTempFileName();
            await ((DiagramDocumentService)host.Root.DiagramDocumentService).SaveDiagramAsync(host.Document.Id, path);
            File.Delete(path);
            Assert.True(await host.ExecuteAsync("ClearDiagramCommand"));
            Assert.Equal(2, host.ConfirmationCount);
            Assert.True(host.Diagram.IsEmpty);
        }
    }
}
