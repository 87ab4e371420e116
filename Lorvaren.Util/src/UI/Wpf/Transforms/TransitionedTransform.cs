using System.Windows.Media;

namespace Lorvaren.Util.UI.Wpf.Transforms
{
    /// <summary>
    /// A transform together with the speed of the transition that the view animates it with.
    /// </summary>
    public sealed class TransitionedTransform
    {
        public Transform Transform { get; }
        public TransitionSpeed TransitionSpeed { get; }

        public TransitionedTransform(Transform transform, TransitionSpeed transitionSpeed = TransitionSpeed.Instant)
        {
            Transform = transform;
            TransitionSpeed = transitionSpeed;
        }
    }
}
