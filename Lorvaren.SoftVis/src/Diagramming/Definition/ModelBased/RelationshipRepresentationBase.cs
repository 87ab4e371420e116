namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// How a model relationship appears in a diagram.
    /// </summary>
    public abstract record RelationshipRepresentationBase;
}
