/*
 * Writes diagram states as indented JSON to a caller's stream and reads them back into a state
 * builder. The injected DTO mapper does all conversion between state and DTO. One serializer per
 * closed generic type omits null values, so defaults the mapper leaves null do not appear in the
 * file.
 */
using System.IO;
using System.Text;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.Persistence;
using Newtonsoft.Json;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// Writes diagram states as JSON and reads them back, through the DTOs of the given payload types.
    /// </summary>
    public class DiagramStateJsonSerializer<TNodePayloadDto, TConnectorPayloadDto> : IDiagramStateSerializer
    {
        private static readonly JsonSerializer JsonSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore
        });

        private readonly IDiagramStateDtoMapper<TNodePayloadDto, TConnectorPayloadDto> _diagramStateDtoMapper;

        public DiagramStateJsonSerializer(IDiagramStateDtoMapper<TNodePayloadDto, TConnectorPayloadDto> diagramStateDtoMapper)
        {
            _diagramStateDtoMapper = diagramStateDtoMapper;
        }

        /// <summary>
        /// The stream is left open.
        /// </summary>
        public void Serialize(IDiagramState diagramState, Stream stream)
        {
            // No byte-order mark is written. Disposing the writer when the method ends flushes its
            // buffer, while leaveOpen keeps the caller's stream usable.
            using var streamWriter = new StreamWriter(stream, new UTF8Encoding(false), 1024, leaveOpen: true);
            JsonSerializer.Serialize(streamWriter, _diagramStateDtoMapper.ToDto(diagramState));
        }

        public IDiagramStateBuilder Deserialize(Stream stream)
        {
            // The reader detects the encoding from a byte-order mark and falls back to UTF-8 when
            // there is none.
            using var streamReader = new StreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen: true);
            using var jsonTextReader = new JsonTextReader(streamReader);
            var diagramStateDto = JsonSerializer.Deserialize<DiagramStateDto<TNodePayloadDto, TConnectorPayloadDto>>(jsonTextReader);
            return _diagramStateDtoMapper.FromDto(diagramStateDto);
        }
    }
}
