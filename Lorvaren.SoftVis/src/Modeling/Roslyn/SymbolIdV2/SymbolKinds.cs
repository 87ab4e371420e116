/*
 * Holds the string names of nine symbol kinds, from assembly down to method, as compile-time
 * constants, which the compiler inlines into every caller.
 */
namespace Lorvaren.SoftVis.Modeling.Roslyn.SymbolIdV2
{
    public static class SymbolKinds
    {
        public const string Assembly = "Assembly";
        public const string Namespace = "Namespace";
        public const string NamedType = "NamedType";
        public const string ArrayType = "ArrayType";
        public const string TypeParameter = "TypeParameter";
        public const string Field = "Field";
        public const string Property = "Property";
        public const string Event = "Event";
        public const string Method = "Method";
    }
}
