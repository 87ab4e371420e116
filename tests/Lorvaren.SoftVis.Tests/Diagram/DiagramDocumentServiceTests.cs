using System;
using System.IO;
using System.Threading.Tasks;
using Lorvaren.SoftVis.App;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Implementation.Persistence;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Tests.Layout;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Services;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Diagram
{
    public class DiagramDocumentServiceTests : IDisposable
    {
        private readonly string _path = Path.GetTempFileName();

        public void Dispose() => File.Delete(_path);

        [Fact]
        public async Task IsDirty_SetByUserChanges_ClearedByReturningToTheStart_AndBySaveLoadAndReset()
        {
            var (diagram, service, document) = await CreateDocumentAsync();
            var nodeId = diagram.AddToDiagram(diagram.AddModelNode("A"));
            Assert.True(document.IsDirty);
            diagram.Entity.RemoveNode(nodeId);
            Assert.False(document.IsDirty);

            nodeId = diagram.AddToDiagram(diagram.AddModelNode("B"));
            await service.SaveDiagramAsync(document.Id, _path);
            Assert.False(document.IsDirty);
            diagram.Entity.UpdateNodeAbsoluteTopLeft(nodeId, new Point2D(5, 5), DiagramNodeChangeReason.AutomaticLayout);
            Assert.False(document.IsDirty);
            diagram.Entity.UpdateNodePinState(nodeId);
            Assert.True(document.IsDirty);

            await service.LoadDiagramAsync(document.Id, _path);
            Assert.False(document.IsDirty);
            diagram.Entity.UpdateNodePinState(nodeId);
            await service.ResetDiagramAsync(document.Id);
            Assert.False(document.IsDirty);
            Assert.True(document.IsInInitialState);
            Assert.Same(document.CurrentState, ((TestDiagramUi)document.Ui).ShownState);
        }

        [Fact]
        public async Task Load_NewIdsFollowTheLoadedOnes()
        {
            var (diagram, service, document) = await CreateDocumentAsync();
            var savedNodeId = diagram.AddToDiagram(diagram.AddModelNode("Saved"));
            await service.SaveDiagramAsync(document.Id, _path);

            var (otherDiagram, otherService, otherDocument) = await CreateDocumentAsync();
            await otherService.LoadDiagramAsync(otherDocument.Id, _path);

            Assert.NotEqual(savedNodeId, otherDiagram.AddToDiagram(otherDiagram.AddModelNode("New")));
        }

        private static async Task<(TestDiagram, DiagramDocumentService, DiagramDocument)> CreateDocumentAsync()
        {
            var diagram = new TestDiagram();
            var serializer = new DiagramStateJsonSerializer<string, string>(
                new DiagramStateDtoMapper<string, string>(diagram.BuilderFactory, new PayloadDtoMapper(), new PayloadDtoMapper(), new PropertyDtoMapper()));
            var service = new DiagramDocumentService(diagram.BuilderFactory, diagram.IdGenerator, serializer);
            var ui = new TestDiagramUi();
            var document = new DiagramDocument(DiagramId.Create(), diagram.Entity, ui, ui, TestDispatcherProvider.Instance);
            service.Add(document);
            await document.StartAsync();
            return (diagram, service, document);
        }

        private sealed class PayloadDtoMapper : IDiagramShapePayloadDtoMapper<string>
        {
            public string ToDto(object payload) => (string)payload;
            public object FromDto(string payloadDto) => payloadDto;
        }

        private sealed class PropertyDtoMapper : IDiagramPropertyDtoMapper
        {
            public string ToDto(string key, object value) => value?.ToString();
            public object FromDto(string key, string valueDto) => bool.Parse(valueDto);
        }
    }
}
