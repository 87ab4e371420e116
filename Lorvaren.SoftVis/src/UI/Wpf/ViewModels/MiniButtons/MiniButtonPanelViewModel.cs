/*
 * Holds one shape's mini buttons and relays their input as panel-level events. Each button,
 * whether passed to the constructor or to Add, is first placed on the last known shape size and
 * then wired. Every button forwards clicks and double clicks, and pin, resize-grip and
 * related-node buttons also forward their own events. UpdateShapeSize stores the size, so buttons
 * added later are placed on it too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The mini buttons of one shape; the data context of the MiniButtonPanel view. It gathers what the user does
    /// with its buttons into the events of <see cref="IMiniButtonPanel"/>.
    /// </summary>
    public sealed class MiniButtonPanelViewModel : ViewModelBase, IMiniButtonPanel
    {
        /// <summary>
        /// Kept so that Add can place a new button on the current shape size without waiting for
        /// the next size update.
        /// </summary>
        private Size2D _shapeSize;

        public MiniButtonPanelViewModel(IEnumerable<MiniButtonViewModelBase> miniButtons)
        {
            MiniButtons = new ObservableCollection<MiniButtonViewModelBase>();

            foreach (var miniButton in miniButtons)
                Add(miniButton);
        }

        public ObservableCollection<MiniButtonViewModelBase> MiniButtons { get; }

        public event Action<IMiniButton> Clicked;
        public event Action<IMiniButton> DoubleClicked;
        public event Action<Vector2D, DragEventType> ResizeGripDragged;
        public event Action<IMiniButton, bool> CheckedStateChanged;
        public event Action<IMiniButton, IRelatedNodeItemUi> AddRelatedNodeRequested;
        public event Action RelatedNodeSelectorOpened;
        public event Action RelatedNodeSelectorClosed;
        public event Action ContextMenuOpening;
        public event Action ContextMenuClosing;

        public Maybe<IMiniButton> TryGetMiniButton(Type miniButtonType)
        {
            // Matches the exact runtime type, so asking for a base type finds nothing; if several
            // buttons share a type, the first in the collection wins.
            var miniButton = MiniButtons.FirstOrDefault(i => i.GetType() == miniButtonType);
            return miniButton == null ? Maybe<IMiniButton>.Nothing : Maybe.Create<IMiniButton>(miniButton);
        }

        public void Add(MiniButtonViewModelBase miniButton)
        {
            // The button is placed and wired before it enters the observable collection, so a view
            // reacting to the collection change finds it already positioned.
            miniButton.UpdateShapeSize(_shapeSize);
            SubscribeToMiniButtonEvents(miniButton);
            MiniButtons.Add(miniButton);
        }

        /// <summary>
        /// Places the buttons on the new size of the shape.
        /// </summary>
        public void UpdateShapeSize(Size2D shapeSize)
        {
            _shapeSize = shapeSize;
            foreach (var miniButton in MiniButtons)
                miniButton.UpdateShapeSize(shapeSize);
        }

        /// <summary>
        /// Called by the view when a context menu opens or closes over the panel.
        /// </summary>
        public void OnContextMenuOpening() => ContextMenuOpening?.Invoke();

        public void OnContextMenuClosing() => ContextMenuClosing?.Invoke();

        private void SubscribeToMiniButtonEvents(MiniButtonViewModelBase miniButton)
        {
            miniButton.Clicked += i => Clicked?.Invoke(i);
            miniButton.DoubleClicked += i => DoubleClicked?.Invoke(i);

            // Each button matches at most one case; other kinds, such as the close button, only
            // forward clicks and double clicks.
            switch (miniButton)
            {
                case PinMiniButtonViewModel pinMiniButton:
                    pinMiniButton.CheckedStateChanged += (i, isChecked) => CheckedStateChanged?.Invoke(i, isChecked);
                    break;

                case ResizeGripViewModel resizeGrip:
                    resizeGrip.Dragged += (dragVector, dragEventType) => ResizeGripDragged?.Invoke(dragVector, dragEventType);
                    break;

                case RelatedNodeMiniButtonViewModel relatedNodeMiniButton:
                    // The item is reported together with the button it came from, so listeners can
                    // tell which relationship type it belongs to.
                    relatedNodeMiniButton.RelatedNodeSelector.ItemSelected += i => AddRelatedNodeRequested?.Invoke(relatedNodeMiniButton, i);
                    // The single IsOpen change is split into opened and closed events; IsOpen
                    // raises only on a real change, so the two alternate.
                    relatedNodeMiniButton.RelatedNodeSelector.IsOpenChanged += isOpen =>
                    {
                        if (isOpen)
                            RelatedNodeSelectorOpened?.Invoke();
                        else
                            RelatedNodeSelectorClosed?.Invoke();
                    };
                    break;
            }
        }
    }
}
