namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// An immutable node of the model.
    /// </summary>
    public interface IModelNode
    {
        ModelNodeId Id { get; }
        string Name { get; }

        /// <summary>
        /// The node's kind, e.g. Class or Namespace; relationship constraints are given in these.
        /// </summary>
        string Stereotype { get; }

        /// <summary>
        /// What the node stands for, e.g. a symbol; can be null.
        /// </summary>
        object Payload { get; }
    }
}
