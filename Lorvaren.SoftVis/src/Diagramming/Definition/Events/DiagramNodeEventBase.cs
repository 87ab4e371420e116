namespace Lorvaren.SoftVis.Diagramming.Definition.Events
{
    /// <summary>
    /// Base class for node event classes.
    /// </summary>
    public abstract record DiagramNodeEventBase : DiagramEventBase;
}
