using System.Linq;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Tests.RoslynDiagram;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Ui
{
    /// <summary>
    /// Pin all and unpin all go from the registered commands through their UI commands to the diagram entity. The
    /// node view models' pin, remove and drag handlers cannot be run here: DiagramNodeViewModel has fields of WPF
    /// types (PresentationFramework), so it does not load under Mono.
    /// </summary>
    public class PinAllNodesCommandTests
    {
        private const string Shapes = @"namespace Sample
{
    public abstract class Shape { }
    public class Polygon : Shape { }
}";

        [Fact]
        public async Task PinAll_PinsEveryNode_UnpinAll_UnpinsThem()
        {
            var host = await RoslynDiagramHost.StartAsync(("/src/Shapes.cs", Shapes));
            host.Caret = ("/src/Shapes.cs", 4, 18);
            await host.ExecuteAsync("AddCurrentSymbolToDiagramWithHierarchyCommand");

            Assert.True(await host.ExecuteAsync("PinAllNodesCommand"));
            Assert.Equal(new[] { true, true }, host.Diagram.Nodes.Select(i => i.IsPinned));

            Assert.True(await host.ExecuteAsync("UnpinAllNodesCommand"));
            Assert.Equal(new[] { false, false }, host.Diagram.Nodes.Select(i => i.IsPinned));
        }
    }
}
