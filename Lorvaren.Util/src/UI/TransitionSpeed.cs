/*
 * Lists the transition speeds; TransitionedTransform pairs one with each transform.
 */
namespace Lorvaren.Util.UI
{
    public enum TransitionSpeed
    {
        None,
        Instant,
        ToMove,
        Medium
    }
}
