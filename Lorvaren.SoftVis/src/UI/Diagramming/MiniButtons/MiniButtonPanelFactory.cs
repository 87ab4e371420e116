/*
 * Builds the small on-shape buttons and resize grips for one diagram shape's view model.
 * CreateForShape tests the shape against several view model types and adds the matching buttons to
 * a new MiniButtonPanelViewModel. Each button gets a RectRelativePlacement that positions it
 * against the shape's rectangle, and a UI command built for the shared diagram and that shape.
 * Related-node buttons come from the relationship type provider, one for each directed
 * relationship type supported for the node's stereotype. Namespace containers share an extra
 * offset that pushes their top-right buttons further left.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Lorvaren.SoftVis.Diagramming;
using Lorvaren.SoftVis.Modeling;
using Lorvaren.SoftVis.Modeling.Roslyn;
using Lorvaren.SoftVis.UI.Diagramming.Controls.RelatedNodeSelector;
using Lorvaren.SoftVis.UI.Diagramming.Shapes;
using Lorvaren.SoftVis.UI.Diagramming.UiCommands;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.UI.Diagramming.MiniButtons
{
    public sealed class MiniButtonPanelFactory
    {
        /// <summary>
        /// Passed into every UI command the factory creates, so all buttons act on this one
        /// diagram.
        /// </summary>
        private readonly Diagram _diagram;
        /// <summary>
        /// Queried only for nodes whose stereotype is not null, to decide which related-node
        /// buttons to add.
        /// </summary>
        private readonly IRelationshipTypeProvider _relationshipTypeProvider;

        public MiniButtonPanelFactory(Diagram diagram, IRelationshipTypeProvider relationshipTypeProvider)
        {
            _diagram = diagram;
            _relationshipTypeProvider = relationshipTypeProvider;
        }

        /// <summary>
        /// The type tests are separate ifs, not else branches, so a shape matching several types
        /// collects buttons from each matching block in this order: members and update, then pin,
        /// close and four grips, then member close, then related-node buttons.
        /// </summary>
        public MiniButtonPanelViewModel CreateForShape(DiagramShapeViewModelBase shape)
        {
            var miniButtonPanel = new MiniButtonPanelViewModel(shape);

            if (shape is LeafNodeViewModel leafNodeViewModel)
            {
                miniButtonPanel.Add(CreateMembersMiniButton(leafNodeViewModel));
                miniButtonPanel.Add(CreateUpdateNodeMiniButton(leafNodeViewModel));
            }

            if (shape is DiagramRectItemViewModelBase rectItemViewModel)
            {
                miniButtonPanel.Add(CreatePinMiniButton(rectItemViewModel));
                miniButtonPanel.Add(CreateCloseMiniButton(rectItemViewModel));
                miniButtonPanel.AddRange(CreateResizeGrips(rectItemViewModel));
            }

            if (shape is LeafNodeMemberViewModel memberViewModel)
            {
                miniButtonPanel.Add(CreateCloseMemberMiniButton(memberViewModel));
            }

            if (shape is DiagramNodeViewModelBase nodeViewModel)
            {
                miniButtonPanel.AddRange(CreateRelatedNodeMiniButtons(nodeViewModel));
            }

            return miniButtonPanel;
        }

        private IEnumerable<MiniButtonViewModelBase> CreateRelatedNodeMiniButtons(DiagramNodeViewModelBase node)
        {
            // This is an iterator method, so nothing runs until AddRange enumerates it. A null
            // stereotype ends the sequence with no buttons and no call to the provider.
            if (node.Stereotype == null) yield break;

            var supportedRelationshipTypes = _relationshipTypeProvider.GetSupportedRelationshipTypes(node.Stereotype);
            foreach (var relationshipType in supportedRelationshipTypes)
            {
                yield return CreateRelatedNodeMiniButtonViewModel(node, relationshipType);
            }
        }

        private MiniButtonViewModelBase CreateCloseMiniButton(DiagramItemViewModelBase item)
        {
            // For a namespace container the offset is 30, so the close button sits at -49 instead
            // of -19 from the right.
            var topRightOffset = GetTopRightOffset(item);

            return new MiniPushButtonViewModel(
                item,
                nameof(MiniButtonType.Close),
                new RectRelativePlacement(HorizontalAlignment.Right, VerticalAlignment.Top, -19 - topRightOffset, 0),
                initialIsEnabledState: true,
                initialIsVisibleState: true,
                executableCommand: new RemoveItemUiCommand(_diagram, item));
        }

        private MiniButtonViewModelBase CreateCloseMemberMiniButton(LeafNodeMemberViewModel member)
        {
            // Centered vertically at a fixed -9 from the right; member buttons never use the
            // namespace offset.
            return new MiniPushButtonViewModel(
                member,
                nameof(MiniButtonType.Close),
                new RectRelativePlacement(HorizontalAlignment.Right, VerticalAlignment.Center, -9, 0),
                initialIsEnabledState: true,
                initialIsVisibleState: true,
                executableCommand: new RemoveMemberUiCommand(_diagram, member));
        }

        private MiniButtonViewModelBase CreatePinMiniButton(DiagramItemViewModelBase item)
        {
            var topRightOffset = GetTopRightOffset(item);

            // Labels anchor to the top-left at 20 and ignore the namespace offset. Leaf nodes and
            // all other items anchor to the top-right at -28 minus the offset and differ only in
            // the last value (11 versus 12).
            RectRelativePlacement placement =
                item is DiagramLabelViewModel
                    ? new RectRelativePlacement(HorizontalAlignment.Left, VerticalAlignment.Top, 20, 0)
                    : item is LeafNodeViewModel
                        ? new RectRelativePlacement(HorizontalAlignment.Right, VerticalAlignment.Top, -28 - topRightOffset, 11)
                        : new RectRelativePlacement(HorizontalAlignment.Right, VerticalAlignment.Top, -28 - topRightOffset, 12);

            return new MiniToggleButtonViewModel(
                item,
                nameof(MiniButtonType.Pin),
                placement,
                initialIsEnabledState: true,
                initialIsVisibleState: true,
                executableCommand: new TogglePinStateUiCommand(_diagram, item));
        }

        private MiniButtonViewModelBase CreateMembersMiniButton(LeafNodeViewModel item)
        {
            var placement = new RectRelativePlacement(HorizontalAlignment.Right, VerticalAlignment.Top, -35, 0);
            // The path resolves to ActualHeaderSize.Height on this item and is one-way, so the
            // placement's vertical translate follows the header height as it changes instead of
            // staying fixed.
            var binding = new Binding(nameof(item.ActualHeaderSize) + "." + nameof(Size.Height)) { Source = item, Mode = BindingMode.OneWay };
            BindingOperations.SetBinding(placement, RectRelativePlacement.VerticalTranslateProperty, binding);

            // Starts hidden, unlike the pin, close and update buttons.
            return new MiniToggleButtonViewModel(
                item,
                nameof(MiniButtonType.Members),
                placement,
                initialIsEnabledState: true,
                initialIsVisibleState: false,
                executableCommand: new ToggleMemberListVisibilityUiCommand(_diagram, item));
        }

        private IReadOnlyCollection<MiniButtonViewModelBase> CreateResizeGrips(DiagramRectItemViewModelBase item)
        {
            var topRightOffset = GetTopRightOffset(item);
            // One reset command instance is shared by all four grips.
            var resetSizeUiCommand = new ResetSizeUiCommand(_diagram, item);

            // Only the NE grip subtracts the namespace offset, like the pin and close buttons
            // anchored at the same corner. The other three grips use fixed ±4 values.
            return new[]
            {
                new ResizeGripViewModel(item, CreateResizeGripType(RectCorner.NE), RectCorner.NE,
                    new RectRelativePlacement(HorizontalAlignment.Right, VerticalAlignment.Top, -4 - topRightOffset, 4),
                    true, true, resetSizeUiCommand),
                new ResizeGripViewModel(item, CreateResizeGripType(RectCorner.SE), RectCorner.SE,
                    new RectRelativePlacement(HorizontalAlignment.Right, VerticalAlignment.Bottom, -4, -4),
                    true, true, resetSizeUiCommand),
                new ResizeGripViewModel(item, CreateResizeGripType(RectCorner.SW), RectCorner.SW,
                    new RectRelativePlacement(HorizontalAlignment.Left, VerticalAlignment.Bottom, 4, -4),
                    true, true, resetSizeUiCommand),
                new ResizeGripViewModel(item, CreateResizeGripType(RectCorner.NW), RectCorner.NW,
                    new RectRelativePlacement(HorizontalAlignment.Left, VerticalAlignment.Top, 4, 4),
                    true, true, resetSizeUiCommand),
            };
        }

        private static string CreateResizeGripType(RectCorner rectCorner)
        {
            // Appends the corner to the button type name, giving each grip a distinct type string.
            // For example, RectCorner.SW yields "ResizeGrip_SW" when the corner's string form is
            // its name.
            return nameof(MiniButtonType.ResizeGrip) + "_" + rectCorner;
        }

        private static double GetTopRightOffset(DiagramItemViewModelBase item)
        {
            // Only a ContainerNodeViewModel whose stereotype is exactly "Namespace" gets 30. Every
            // other item, including one with a null stereotype, gets 0.
            return item is ContainerNodeViewModel container && container.Stereotype == "Namespace"
                ? 30
                : 0;
        }

        private MiniButtonViewModelBase CreateUpdateNodeMiniButton(DiagramNodeViewModelBase diagramNode)
        {
            // Fixed top-right placement at -13, 11 with no namespace offset; CreateForShape calls
            // this only for leaf nodes.
            return new MiniPushButtonViewModel(
                diagramNode,
                 nameof(MiniButtonType.Update),
                new RectRelativePlacement(HorizontalAlignment.Right, VerticalAlignment.Top, -13, 11),
                initialIsEnabledState: true,
                initialIsVisibleState: true,
                executableCommand: new UpdateNodeFromSourceUiCommand(_diagram, diagramNode));
        }

        private RelatedNodeMiniButtonViewModel CreateRelatedNodeMiniButtonViewModel(DiagramNodeViewModelBase diagramNode, DirectedRelationshipType directedRelationshipType)
        {
            // Each related-node button gets its own selector and its own pair of commands: one
            // shows the selector and one adds all relationships of this type.
            var searchState = GetInitialRelatedNodeSearchState(diagramNode, directedRelationshipType);
            var relatedNodeSelector = CreateRelatedNodeSelector(diagramNode);

            // The relationship type's string form serves as the button type name, and its
            // placement comes from DiagramShapeDecoratorPlacementProvider. Like the members
            // button, it starts hidden.
            return new RelatedNodeMiniButtonViewModel(
                diagramNode,
                directedRelationshipType.ToString(),
                DiagramShapeDecoratorPlacementProvider.GetPlacement(directedRelationshipType),
                directedRelationshipType,
                relatedNodeSelector,
                new ShowRelatedNodesSelectorUiCommand(_diagram, diagramNode, directedRelationshipType),
                new AddRelationshipsByTypeUiCommand(_diagram, diagramNode, directedRelationshipType),
                searchState,
                initialIsEnabledState: true,
                initialIsVisibleState: false);
        }

        private RelatedNodeSelectorViewModel CreateRelatedNodeSelector(DiagramNodeViewModelBase diagramNode)
        {
            // A new selector for each button, wrapping a command built for this diagram and source
            // node.
            return new RelatedNodeSelectorViewModel(new AddRelatedNodeWithSelectorUiCommand(_diagram, diagramNode));
        }

        private SearchState GetInitialRelatedNodeSearchState(DiagramNodeViewModelBase diagramNode, DirectedRelationshipType directedRelationshipType)
        {
            // Returns Unknown whatever node or relationship type is passed in.
            return SearchState.Unknown;
        }
    }
}
