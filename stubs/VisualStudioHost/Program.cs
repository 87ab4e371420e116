// Stands in for Visual Studio, which cannot run here: a console program that plays the host and nothing more. It calls
// the composition root as the package does, registers the commands it returns, and reads one typed command per line,
// running it only when it is visible and enabled, as Visual Studio's menus do. Windows are printed (ConsoleHostUiService).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Commands;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.Util.Collections;

namespace Lorvaren.SoftVis.VisualStudioHost
{
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            if (args.Length != 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: mono VisualStudioHost.exe <folder of C# files>");
                return 1;
            }

            await RunAsync(args[0]);
            return 0;
        }

        private static async Task RunAsync(string solutionFolder)
        {
            var csharpFileCount = Directory.GetFiles(solutionFolder, "*.cs", SearchOption.AllDirectories).Length;
            Console.WriteLine($"Solution folder {solutionFolder}: {csharpFileCount} C# files");

            var hostUiService = new ConsoleHostUiService();
            var roslynWorkspaceProvider = new ConsoleRoslynWorkspaceProvider(solutionFolder);
            var diagramToolUiService = new ConsoleDiagramToolUiService();
            var compositionRoot = new CompositionRoot(hostUiService, roslynWorkspaceProvider, (_, _) => diagramToolUiService,
                new ConsoleUiThread());
            roslynWorkspaceProvider.RoslynSymbolFactory = compositionRoot.RoslynSymbolFactory;
            hostUiService.TaskMonitor = compositionRoot.TaskMonitor;
            hostUiService.Commands = await compositionRoot.StartAsync();

            var licensingService = compositionRoot.LicensingService;
            Console.WriteLine($"License: {licensingService.LicensingInfo.State}. {licensingService.LicensingInfo.ToDescription()}");
            await hostUiService.UpdateCommandUiAsync();
            Console.WriteLine("Type a command name, 'list', 'activate <key>', 'trial [<email>]' or 'quit'. With the commands that add to the diagram:");
            Console.WriteLine("  AddCurrentSymbolToDiagramWithHierarchy <file:line:column of the caret>, AddSelectedSolutionItemsToDiagram <paths>,");
            Console.WriteLine("  AddSolutionItemsToDiagram <x,y where dropped> <paths>, AddItemsToDiagram <names of model nodes>");

            while (true)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null)
                    return;

                // Visual Studio invokes commands from its menus, but here each typed line is one
                // command. Splitting into at most two parts keeps everything after the first space
                // as a single argument, such as a list of paths or a caret.
                var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                // Visual Studio's workspace follows the edits of the files as they are made.
                foreach (var filePath in roslynWorkspaceProvider.TakeInChangedFiles())
                    Console.WriteLine($"[workspace] {filePath} taken in");

                var argument = words.Length > 1 ? words[1] : null;
                switch (words[0].ToLowerInvariant())
                {
                    case "quit":
                    case "exit":
                        return;
                    case "list":
                        await hostUiService.UpdateCommandUiAsync();
                        break;
                    // The about panel's Activate and Start trial buttons, with the key typed instead of entered in
                    // the license key dialog (WPF).
                    case "activate":
                        Console.WriteLine((await licensingService.ActivateAsync(argument)).ToActivationOutcomeMessage());
                        break;
                    case "trial":
                        Console.WriteLine((await licensingService.StartTrialAsync(argument)).ToActivationOutcomeMessage());
                        break;
                    default:
                        await RunCommandAsync(hostUiService, words[0], GetCommandParameter(words[0], argument ?? string.Empty,
                            hostUiService, roslynWorkspaceProvider, compositionRoot));
                        break;
                }
            }
        }

        /// <summary>
        /// What Visual Studio would have when the command is invoked: the caret, the Solution Explorer selection, the
        /// items dropped on the diagram, or the model nodes picked on it.
        /// </summary>
        private static object GetCommandParameter(string name, string argument, ConsoleHostUiService hostUiService,
            ConsoleRoslynWorkspaceProvider roslynWorkspaceProvider, CompositionRoot compositionRoot)
        {
            var words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (name.ToLowerInvariant())
            {
                case "addcurrentsymboltodiagramwithhierarchy":
                    // No editor is open, so the caret is taken from the typed file:line:column,
                    // and the command itself gets no parameter.
                    roslynWorkspaceProvider.Caret = argument;
                    return null;
                case "addselectedsolutionitemstodiagram":
                    hostUiService.SelectedPaths = words;
                    return null;
                case "addsolutionitemstodiagram":
                    // Without a mouse drop, the first typed word gives the drop point, or 0,0 when
                    // nothing is typed; the remaining words are the dropped paths.
                    return new AddSolutionItemsToDiagramCommandParameters(
                        words.Skip(1).Select(ConsoleHostUiService.GetSolutionItemSpecification).ToList(), Point2D.Parse(words.FirstOrDefault() ?? "0,0"));
                case "additemstodiagram":
                    var diagramDocument = compositionRoot.DiagramDocumentService.TryGetById(AppDefaults.DiagramId).Value;
                    var modelNodeIds = diagramDocument.CurrentState.ModelState.Nodes.Where(i => i.Name.In(words)).Select(i => i.Id).ToList();
                    return new AddItemsToDiagramCommandParameters(modelNodeIds, diagramDocument.Ui.ViewportRect.Center);
                default:
                    return argument;
            }
        }

        private static async Task RunCommandAsync(ConsoleHostUiService hostUiService, string name, object parameter)
        {
            var commandSpecification = hostUiService.Commands.FirstOrDefault(i =>
                string.Equals(ConsoleHostUiService.GetCommandName(i), name, StringComparison.OrdinalIgnoreCase));
            if (commandSpecification == null)
            {
                Console.WriteLine($"Unknown command: {name}");
                return;
            }

            var command = commandSpecification.Command;
            if (!await command.IsVisibleAsync() || !await command.IsEnabledAsync())
            {
                Console.WriteLine($"{name} is disabled; Visual Studio does not run it.");
                return;
            }

            var succeeded = await command.ExecuteAsync(parameter);
            Console.WriteLine($"{ConsoleHostUiService.GetCommandName(commandSpecification)}: {(succeeded ? "done" : "failed")}");
        }
    }
}
