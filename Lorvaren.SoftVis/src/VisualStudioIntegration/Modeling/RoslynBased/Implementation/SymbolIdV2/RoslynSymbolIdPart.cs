using Newtonsoft.Json;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV2
{
    /// <summary>
    /// Contains fields that are needed to map to and from a symbol.
    /// </summary>
    public sealed record RoslynSymbolIdPart(
    [property: JsonProperty("K")] string SymbolKind,
    [property: JsonProperty("N")] string? SymbolName = null,
    [property: JsonProperty("V")] string? AssemblyVersion = null,
    [property: JsonProperty("R")] int? ArrayRank = null,
    [property: JsonProperty("E")] RoslynSymbolIdPart? ArrayElementType = null,
    [property: JsonProperty("A")] int? Arity = null,
    [property: JsonProperty("T")] RoslynSymbolIdPart[]? TypeArguments = null,
    [property: JsonProperty("S")] string? MethodSignature = null,
    [property: JsonProperty("C")] RoslynSymbolIdPart? Container = null
    );
}
