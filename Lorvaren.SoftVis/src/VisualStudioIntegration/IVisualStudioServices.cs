/*
 * Gives the extension access to Visual Studio host services: the automation object, the UI shell,
 * the menu command service, the Roslyn workspace, the theme, the service provider, and tool and
 * editor windows. Most getters return their service at once, while the text manager, solution and
 * editor adapter services come back through Tasks.
 */
using System;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming;

namespace Lorvaren.SoftVis.VisualStudioIntegration
{
    /// <summary>
    /// Provides access to the services of the host Visual Studio environment.
    /// </summary>
    public interface IVisualStudioServices
    {
        EnvDTE80.DTE2 GetHostEnvironmentService();
        Microsoft.VisualStudio.Shell.Interop.IVsUIShell GetHostUiShellService();
        Microsoft.VisualStudio.Shell.OleMenuCommandService GetMenuCommandService();
        Task<Microsoft.VisualStudio.TextManager.Interop.IVsTextManager> GetTextManagerServiceAsync();
        Task<Microsoft.VisualStudio.Shell.Interop.IVsSolution> GetVisualStudioSolutionServiceAsync();
        Task<Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService> GetEditorAdaptersFactoryServiceAsync();
        Microsoft.CodeAnalysis.Workspace GetWorkspace();
        Themes.Theme GetTheme();
        /// <summary>
        /// The instanceId parameter defaults to 0, and the constraint limits TWindow to
        /// ToolWindowPane types for both showing and finding windows.
        /// </summary>
        Task ShowToolWindowAsync<TWindow>(int instanceId = 0) where TWindow : Microsoft.VisualStudio.Shell.ToolWindowPane;
        Task<TWindow> FindToolWindowAsync<TWindow>(int instanceId = 0) where TWindow : Microsoft.VisualStudio.Shell.ToolWindowPane;
        IServiceProvider GetVsServiceProvider();
        DiagramEditorWindowPane GetDiagramEditorWindowPane(Diagram diagram);
        void ShowAboutDialog();
    }
}
