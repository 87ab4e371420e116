namespace Lorvaren.SoftVis.Graphs.TypeConstrained
{
    /// <summary>
    /// Tells which edges a graph of stereotyped vertices may hold.
    /// </summary>
    public interface IGraphConstraintProvider
    {
        bool IsEdgeAllowed(string edgeStereotype, string sourceVertexStereotype, string targetVertexStereotype);
    }
}
