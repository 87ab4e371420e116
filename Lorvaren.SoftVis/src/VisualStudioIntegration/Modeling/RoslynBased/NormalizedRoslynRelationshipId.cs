namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// A relationship id without its relationship symbol part; relationships sharing it are one model relationship.
    /// </summary>
    public sealed record NormalizedRoslynRelationshipId(string Id)
    {
        public override string ToString() => Id;
    }
}
