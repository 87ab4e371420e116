namespace Lorvaren.SoftVis
{
    /// <summary>
    /// Enumerates the possible accessibilities of model nodes.
    /// Abstraction of smybol type accessibility of Roslyn and Microsoft.VisualStudio.Language.
    /// </summary>
    public enum ModelNodeAccessibility
    {
        /// <summary>
        /// NotApplicable is for nodes that have no accessibility of their own.
        /// </summary>
        NotApplicable,
        Private,
        Protected,
        Internal,
        Public
    }
}
