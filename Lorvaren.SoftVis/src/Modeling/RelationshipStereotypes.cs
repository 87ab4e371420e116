/*
 * Holds relationship stereotype names as string constants that are compared as plain strings.
 */
namespace Lorvaren.SoftVis.Modeling
{
    /// <summary>
    /// The stereotype(s) of a relationship.
    /// </summary>
    public static class RelationshipStereotypes
    {
        /// <summary>
        /// Each value comes from nameof, so it equals the member's own name; for example,
        /// Dependency is "Dependency". Renaming a member therefore changes the string it stands
        /// for.
        /// </summary>
        public const string Dependency = nameof(Dependency);
        public const string Note = nameof(Note);
        public const string Containment = nameof(Containment);
        public const string Inheritance = nameof(Inheritance);
        public const string Implementation = nameof(Implementation);
        public const string Association = nameof(Association);
        public const string GenericConstruction = nameof(GenericConstruction);
        public const string GenericTypeArgument = nameof(GenericTypeArgument);
        public const string AssemblyReference = nameof(AssemblyReference);
    }
}
