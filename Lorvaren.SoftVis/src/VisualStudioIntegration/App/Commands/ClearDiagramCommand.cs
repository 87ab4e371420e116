/*
 * Resets the default diagram to its initial state, asking the user to confirm first when unsaved
 * changes would be lost.
 */
using System.Threading.Tasks;
using Lorvaren.SoftVis.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    internal sealed class ClearDiagramCommand : LoseDiagramChangesCommandBase
    {
        private readonly DiagramDocument _diagramDocument;
        private readonly IDiagramDocumentService _diagramDocumentService;

        public ClearDiagramCommand(ILicensingService licensingService, IApplicationUiService applicationUiService, IDiagramDocumentService diagramDocumentService)
            : base(licensingService, applicationUiService)
        {
            _diagramDocument = diagramDocumentService.TryGetById(AppDefaults.DiagramId).Value;
            _diagramDocumentService = diagramDocumentService;
        }

        /// <summary>
        /// Disabled while the diagram is already in its initial state, in addition to whatever the
        /// base class requires.
        /// </summary>
        public override async Task<bool> IsEnabledAsync()
        {
            return await base.IsEnabledAsync() && !_diagramDocument.IsInInitialState;
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            // A diagram that is already initial has nothing to reset; this counts as success, not
            // as a cancellation.
            if (_diagramDocument.IsInInitialState)
                return true;

            // Confirmation is asked only for a dirty diagram; declining returns false and leaves
            // the diagram untouched.
            if (_diagramDocument.IsDirty && !await IsLoseChangesConfirmedAsync())
                return false;

            // The reset is bounded by the token from CreateCommandTimeoutToken.
            await _diagramDocumentService.ResetDiagramAsync(_diagramDocument.Id, CreateCommandTimeoutToken()).ConfigureAwait(false);
            return true;
        }
    }
}
