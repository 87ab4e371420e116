// Stands in for Visual Studio, which cannot run here: a console program that plays the host and nothing more. It calls
// the composition root as the package does, registers the commands it returns, and reads one typed command per line,
// running it only when it is visible and enabled, as Visual Studio's menus do. Windows are printed (ConsoleHostUiService).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;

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
            var compositionRoot = new CompositionRoot(hostUiService);
            hostUiService.TaskMonitor = compositionRoot.TaskMonitor;
            hostUiService.Commands = await compositionRoot.StartAsync();

            var licensingService = compositionRoot.LicensingService;
            Console.WriteLine($"License: {licensingService.LicensingInfo.State}. {licensingService.LicensingInfo.ToDescription()}");
            await hostUiService.UpdateCommandUiAsync();
            Console.WriteLine("Type a command name, 'list', 'activate <key>', 'trial [<email>]' or 'quit'.");

            while (true)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null)
                    return;

                var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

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
                        await RunCommandAsync(hostUiService, words[0], argument);
                        break;
                }
            }
        }

        private static async Task RunCommandAsync(ConsoleHostUiService hostUiService, string name, string argument)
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

            var succeeded = await command.ExecuteAsync(argument);
            Console.WriteLine($"{ConsoleHostUiService.GetCommandName(commandSpecification)}: {(succeeded ? "done" : "failed")}");
        }
    }
}
