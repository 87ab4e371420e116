using System.Collections.Generic;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The UI of a diagram node, with its place in the node hierarchy.
    /// </summary>
    public interface IDiagramNodeUi : IDiagramShapeUi
    {
        DiagramNodeId Id { get; }
        IEnumerable<IDiagramNodeUi> Children { get; }

        /// <summary>
        /// A dependent node is pinned, unpinned and removed together with its parent.
        /// </summary>
        bool IsDependentNode { get; }

        /// <summary>
        /// 0 for a root node, the parent's level + 1 for a child.
        /// </summary>
        int HierarchyLevel { get; }

        void AddChild(IDiagramNodeUi childNodeUi);
        void RemoveChild(IDiagramNodeUi childNodeUi);
        void UpdateParent(IDiagramNodeUi newParent);
        void SetHierarchyLevel(int hierarchyLevel);

        /// <summary>
        /// Asks for the node to be removed from the diagram.
        /// </summary>
        void Remove();
    }
}
