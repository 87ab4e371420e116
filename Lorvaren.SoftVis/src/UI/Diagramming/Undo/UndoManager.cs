/*
 * Keeps paired undo and redo stacks of actions. Recording pushes onto the undo stack and empties
 * the redo stack. Popping moves an action to the opposite stack and returns it without running it.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using Lorvaren.SoftVis.UI.Diagramming.UndoableActions;
using Lorvaren.Util.Collections;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.UI.Diagramming.Undo
{
    public sealed class UndoManager : UiThreadBoundObject
    {
        /// <summary>
        /// Capacity passed to both stacks.
        /// </summary>
        private const int MaxStackSize = 1000;

        private readonly BoundedStack<IUndoableAction> _undoStack = new BoundedStack<IUndoableAction>(MaxStackSize);
        private readonly BoundedStack<IUndoableAction> _redoStack = new BoundedStack<IUndoableAction>(MaxStackSize);

        public UndoManager(Dispatcher uiThreadDispatcher)
            : base(uiThreadDispatcher)
        {
        }

        public IEnumerable<IUndoableAction> UndoStack => _undoStack;
        public IEnumerable<IUndoableAction> RedoStack => _redoStack;

        public void RecordAction(IUndoableAction action)
        {
            AssertUiThread();

            // Clearing means redo only offers actions undone since the latest recorded action.
            _redoStack.Clear();
            _undoStack.Push(action);
        }

        public IUndoableAction PopUndoItem()
        {
            AssertUiThread();

            // An empty stack yields null, so callers must check the result.
            if (_undoStack.Count <= 0)
                return null;

            var undoableAction = _undoStack.Pop();
            // Example: record A then B; PopUndoItem returns B, and PopRedoItem then returns B
            // again.
            _redoStack.Push(undoableAction);
            return undoableAction;
        }

        public IUndoableAction PopRedoItem()
        {
            AssertUiThread();

            if (_redoStack.Count <= 0)
                return null;

            var undoableAction = _redoStack.Pop();
            // Pushing back lets a later PopUndoItem undo this action once more.
            _undoStack.Push(undoableAction);
            return undoableAction;
        }
    }
}
