using System;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.App;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App
{
    /// <summary>
    /// Holds the diagram documents; resets, loads and saves them and tracks their unsaved changes.
    /// </summary>
    public interface IDiagramDocumentService
    {
        event Action<DiagramId, bool> IsDirtyChanged;
        event Action<DiagramId> DiagramReset;
        event Action<DiagramId, string> DiagramLoaded;

        void Add(DiagramDocument diagramDocument);
        Maybe<DiagramDocument> TryGetById(DiagramId diagramId);

        Task ResetDiagramAsync(DiagramId diagramId, CancellationToken cancellationToken = default);
        Task LoadDiagramAsync(DiagramId diagramId, string path, CancellationToken cancellationToken = default);
    }
}
