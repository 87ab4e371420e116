/*
 * Selects whether a container node is drawn as a rectangle or a folder.
 */
namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    public enum ContainerNodeShapeMode
    {
        Rectangle,
        Folder
    }
}
