using System.Collections.Generic;

namespace Lorvaren.SoftVis.VisualStudioIntegration
{
    /// <summary>
    /// Items of the solution tree (projects, folders, documents) that the host hands over, e.g. the
    /// selection of Solution Explorer. Folders are given by the projects and documents in them.
    /// </summary>
    public sealed class SolutionItems
    {
        /// <summary>
        /// Each item by its kind and the full path of its file.
        /// </summary>
        public IReadOnlyCollection<(SolutionItemType Type, string FilePath)> Items { get; }

        public SolutionItems(IReadOnlyCollection<(SolutionItemType Type, string FilePath)> items)
        {
            Items = items;
        }
    }
}
