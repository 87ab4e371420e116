using System.Linq;
using System.Threading.Tasks;
using EnvDTE;
using EnvDTE80;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.Util;
using Microsoft;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Shell
{
    /// <summary>
    /// Visual Studio's Roslyn workspace, the symbol at the caret of the active document, and going to a symbol's
    /// source in the editor.
    /// </summary>
    internal sealed class VisualStudioRoslynWorkspaceProvider : RoslynWorkspaceProviderBase
    {
        /// <summary>
        /// The workspace is exported to MEF under the name of its type, which is in an assembly that is not referenced
        /// here; asked for as an object, the export is found by that name alone.
        /// </summary>
        private const string VisualStudioWorkspaceContractName = "Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace";

        private readonly AsyncPackage _package;

        public VisualStudioRoslynWorkspaceProvider(AsyncPackage package)
        {
            _package = package;
        }

        public override async Task<Workspace> GetWorkspaceAsync()
        {
            var componentModel = (IComponentModel)await _package.GetServiceAsync(typeof(SComponentModel));
            Assumes.Present(componentModel);
            return (Workspace)componentModel.DefaultExportProvider.GetExportedValue<object>(VisualStudioWorkspaceContractName);
        }

        public override async Task<Maybe<RoslynSymbol>> TryGetCurrentRoslynSymbolAsync()
        {
            var dte = await GetDteAsync();
            var activeDocument = dte.ActiveDocument;
            if (!(activeDocument?.Selection is TextSelection textSelection))
                return Maybe<RoslynSymbol>.Nothing;

            var activePoint = textSelection.ActivePoint;
            return await TryGetRoslynSymbolAtAsync(activeDocument.FullName, activePoint.Line, activePoint.LineCharOffset);
        }

        /// <summary>
        /// Opens the file of the symbol's first declaration and puts the caret at the declaration.
        /// </summary>
        public override async Task ShowSourceAsync(RoslynSymbol roslynSymbol)
        {
            var location = roslynSymbol.NativeSymbol.Locations.FirstOrDefault(i => i.IsInSource);
            if (location == null)
                return;

            var lineSpan = location.GetLineSpan();
            var dte = await GetDteAsync();
            dte.ItemOperations.OpenFile(lineSpan.Path);
            ((TextSelection)dte.ActiveDocument.Selection).MoveToLineAndOffset(lineSpan.StartLinePosition.Line + 1, lineSpan.StartLinePosition.Character + 1);
        }

        private async Task<DTE2> GetDteAsync()
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            var dte = (DTE2)await _package.GetServiceAsync(typeof(SDTE));
            Assumes.Present(dte);
            return dte;
        }
    }
}
