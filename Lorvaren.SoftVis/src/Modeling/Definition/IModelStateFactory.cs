namespace Lorvaren.SoftVis.Modeling.Definition
{
    public interface IModelStateFactory
    {
        /// <summary>
        /// A new, empty model state.
        /// </summary>
        IModelState Create();
    }
}
