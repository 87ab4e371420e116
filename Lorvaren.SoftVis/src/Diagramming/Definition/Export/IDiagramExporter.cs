using System.Threading.Tasks;

namespace Lorvaren.SoftVis.Diagramming.Definition.Export
{
    /// <summary>
    /// Saves a diagram as an image file.
    /// </summary>
    public interface IDiagramExporter
    {
        /// <summary>
        /// Saves a diagram as an image file.
        /// </summary>
        Task ExportAsync(IDiagramState diagramState, string path);
    }
}
