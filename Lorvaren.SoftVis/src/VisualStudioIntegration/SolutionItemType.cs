/*
 * Enumerates the two kinds a solution item can be: a document or a project.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration
{
    public enum SolutionItemType
    {
        Document,
        Project
    }
}
