using System;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The mini buttons of one shape. It reports what the user does with them.
    /// </summary>
    public interface IMiniButtonPanel
    {
        event Action<IMiniButton> Clicked;
        event Action<IMiniButton> DoubleClicked;
        event Action<Vector2D, DragEventType> ResizeGripDragged;
        event Action<IMiniButton, bool> CheckedStateChanged;
        event Action<IMiniButton, IRelatedNodeItemUi> AddRelatedNodeRequested;
        event Action RelatedNodeSelectorOpened;
        event Action RelatedNodeSelectorClosed;
        event Action ContextMenuOpening;
        event Action ContextMenuClosing;

        Maybe<IMiniButton> TryGetMiniButton(Type miniButtonType);
    }
}
