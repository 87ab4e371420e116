/*
 * String constants naming symbol kinds, each spelled exactly like its constant name; these first
 * ones cover assemblies, namespaces and types.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV2
{
    public static class SymbolKinds
    {
        public const string Assembly = "Assembly";
        public const string Namespace = "Namespace";
        public const string NamedType = "NamedType";
        public const string ArrayType = "ArrayType";
        public const string TypeParameter = "TypeParameter";

        /// <summary>
        /// Member kinds: fields, properties, events and methods.
        /// </summary>
        public const string Field = "Field";
        public const string Property = "Property";
        public const string Event = "Event";
        public const string Method = "Method";
    }
}
