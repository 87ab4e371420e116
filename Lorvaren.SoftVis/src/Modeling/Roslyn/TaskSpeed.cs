namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Defines the primitive complexities of speed.
    /// </summary>
    public enum TaskSpeed
    {
        /// <summary>
        /// Ordered from fastest to slowest, which lets a maximum speed cap which finders run.
        /// </summary>
        Fast,
        Medium,
        Slow
    }
}
