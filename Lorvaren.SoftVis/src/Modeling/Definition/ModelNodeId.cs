using System.Threading;

namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// Identifies a model node. Create gives a new id each time (ids are not persisted).
    /// </summary>
    public readonly record struct ModelNodeId(long Value)
    {
        private static long _lastValue;

        public static ModelNodeId Create() => new ModelNodeId(Interlocked.Increment(ref _lastValue));

        public override string ToString() => $"ModelNode#{Value}";
    }
}
