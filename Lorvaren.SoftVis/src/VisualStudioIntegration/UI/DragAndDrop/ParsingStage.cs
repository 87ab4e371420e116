/*
 * Names the stages of a parse: in progress, result ready, finished, or error.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.DragAndDrop
{
    public enum ParsingStage
    {
        InProgress,
        ResultReady,
        Finished,
        Error
    }
}
