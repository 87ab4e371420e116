/*
 * Gives the direction, up or down, in which a member moves.
 */
namespace Lorvaren.SoftVis.UI.Diagramming
{
    public enum MemberMoveDirection
    {
        Up,
        Down
    }
}
