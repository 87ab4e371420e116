/*
 * Stages of drag-and-drop parsing: in progress, result ready, finished, or error.
 */
using System.Runtime.CompilerServices;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DragAndDrop
{
    public enum ParsingStage
    {
        InProgress,
        ResultReady,
        Finished,
        Error
    }
}
