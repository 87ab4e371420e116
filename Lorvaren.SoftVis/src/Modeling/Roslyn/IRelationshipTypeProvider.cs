/*
 * Maps a stereotype string to the directed relationship types it supports.
 */
using System.Collections.Generic;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    public interface IRelationshipTypeProvider
    {
        IEnumerable<DirectedRelationshipType> GetSupportedRelationshipTypes(string stereotype);
    }
}
