/*
 * Requires every version-2 node DTO to expose an integer identifier.
 */
namespace Lorvaren.SoftVis.Diagramming.Persistence.V2
{
    public interface IDiagramNodeDtoV2
    {
        int Id { get; }
    }
}
