using System.IO;

namespace Lorvaren.SoftVis.Diagramming.Definition.Persistence
{
    /// <summary>
    /// Writes a diagram state to a stream and reads it back.
    /// </summary>
    public interface IDiagramStateSerializer
    {
        void Serialize(IDiagramState diagramState, Stream stream);

        /// <summary>
        /// Returns a builder holding the read nodes, connectors and properties.
        /// </summary>
        IDiagramStateBuilder Deserialize(Stream stream);
    }
}
