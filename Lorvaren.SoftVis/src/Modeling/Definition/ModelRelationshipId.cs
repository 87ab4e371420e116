using System.Threading;

namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// Identifies a model relationship. Create gives a new id each time (ids are not persisted).
    /// </summary>
    public readonly record struct ModelRelationshipId(long Value)
    {
        private static long _lastValue;

        public static ModelRelationshipId Create() => new ModelRelationshipId(Interlocked.Increment(ref _lastValue));

        public override string ToString() => $"ModelRelationship#{Value}";
    }
}
