/*
 * Names the stages of a drag: prepared, cancelled, moving, paused or finished.
 */
namespace Lorvaren.SoftVis.UI
{
    public enum DragEventType
    {
        Prepared,
        Cancelled,
        Moving,
        Paused,
        Finished
    }
}
