/*
 * Names the stages of a resize: prepared, resizing, finished or cancelled.
 */
namespace Lorvaren.SoftVis.UI.Diagramming
{
    public enum ResizeEventType
    {
        Prepared,
        Resizing,
        Finished,
        Cancelled
    }
}
