namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// Holds the current model state and replaces it on each change.
    /// </summary>
    public interface IModelEntity
    {
        /// <summary>
        /// Removes every node and relationship.
        /// </summary>
        void Clear();
    }
}
