// Stands in for Visual Studio's Roslyn workspace: the C# files of a folder are loaded into an AdhocWorkspace as one
// project and follow the edits of the folder, and the caret is at a typed file:line:column.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Lorvaren.SoftVis.VisualStudioHost
{
    internal sealed class ConsoleRoslynWorkspaceProvider : RoslynWorkspaceProviderBase
    {
        private readonly AdhocWorkspace _workspace = new AdhocWorkspace();
        private readonly string _folder;
        private readonly Dictionary<string, DateTime> _lastWriteTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// As typed: file:line:column, line and column counted from 1, the file by its path or name. Null while no
        /// document is active.
        /// </summary>
        public string Caret { get; set; }

        public ConsoleRoslynWorkspaceProvider(string folder)
        {
            _folder = folder;
            var project = _workspace.AddProject(Path.GetFileName(Path.GetFullPath(folder)), LanguageNames.CSharp)
                .AddMetadataReferences(new[] { typeof(object), typeof(Enumerable) }
                    .Select(i => MetadataReference.CreateFromFile(i.Assembly.Location)));

            _workspace.TryApplyChanges(project.Solution);
            TakeInChangedFiles();
        }

        /// <summary>
        /// As Visual Studio's workspace follows edits: takes in the folder's C# files that were added, changed or
        /// deleted since the last look, and returns their paths.
        /// </summary>
        public IReadOnlyCollection<string> TakeInChangedFiles()
        {
            var project = _workspace.CurrentSolution.Projects.Single();
            var filePaths = Directory.GetFiles(_folder, "*.cs", SearchOption.AllDirectories).Select(Path.GetFullPath).ToList();
            var changedFilePaths = new List<string>();

            foreach (var document in project.Documents.Where(i => !filePaths.Contains(i.FilePath)).ToList())
            {
                project = project.RemoveDocument(document.Id);
                _lastWriteTimes.Remove(document.FilePath);
                changedFilePaths.Add(document.FilePath);
            }

            foreach (var filePath in filePaths)
            {
                var lastWriteTime = File.GetLastWriteTimeUtc(filePath);
                if (_lastWriteTimes.TryGetValue(filePath, out var takenInWriteTime) && takenInWriteTime == lastWriteTime)
                    continue;

                _lastWriteTimes[filePath] = lastWriteTime;
                changedFilePaths.Add(filePath);
                var text = SourceText.From(File.ReadAllText(filePath));
                var document = project.Documents.FirstOrDefault(i => i.FilePath == filePath);
                project = document == null
                    ? project.AddDocument(Path.GetFileName(filePath), text, filePath: filePath).Project
                    : document.WithText(text).Project;
            }

            _workspace.TryApplyChanges(project.Solution);
            return changedFilePaths;
        }

        public override Task<Workspace> GetWorkspaceAsync() => Task.FromResult<Workspace>(_workspace);

        public override async Task<Maybe<RoslynSymbol>> TryGetCurrentRoslynSymbolAsync()
        {
            var parts = Caret?.Trim().Split(':');
            if (parts == null || parts.Length < 3 || !int.TryParse(parts[parts.Length - 2], out var line) || !int.TryParse(parts[parts.Length - 1], out var column))
                return Maybe<RoslynSymbol>.Nothing;

            var filePath = string.Join(":", parts.Take(parts.Length - 2));
            var document = _workspace.CurrentSolution.Projects.SelectMany(i => i.Documents).FirstOrDefault(i => IsFile(i, filePath));
            return document == null
                ? Maybe<RoslynSymbol>.Nothing
                : await TryGetRoslynSymbolAtAsync(document.FilePath, line, column).ConfigureAwait(false);
        }

        /// <summary>
        /// Prints where the source is, as the document window would show it.
        /// </summary>
        public override Task ShowSourceAsync(RoslynSymbol roslynSymbol)
        {
            var location = roslynSymbol.NativeSymbol.Locations.FirstOrDefault(i => i.IsInSource);
            if (location != null)
            {
                var span = location.GetLineSpan();
                Console.WriteLine($"Source of {roslynSymbol.NativeSymbol.Name}: {span.Path}:{span.StartLinePosition.Line + 1}:{span.StartLinePosition.Character + 1}");
            }

            return Task.CompletedTask;
        }

        private static bool IsFile(Document document, string filePath)
            => string.Equals(document.FilePath, Path.GetFullPath(filePath), StringComparison.Ordinal)
               || string.Equals(document.Name, filePath, StringComparison.Ordinal);
    }
}
