/*
 * Names the two directions in which a zoom can go.
 */
namespace Lorvaren.Util.UI
{
    public enum ZoomDirection
    {
        ZoomIn,
        ZoomOut
    }
}
