using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DragAndDrop
{
    /// <summary>
    /// Reads the items dragged from Solution Explorer (or files dragged from the file system) out of the drag data.
    /// Solution Explorer puts a DROPFILES block in its own formats: a header whose first field is the offset of a
    /// list of zero-terminated UTF-16 strings, one per item: "{project guid}|project path" for a project,
    /// "{project guid}|project path|item path" for an item of a project.
    /// </summary>
    public static class SolutionExplorerDropParser
    {
        private static readonly string[] SolutionExplorerFormats = { "CF_VSSTGPROJECTITEMS", "CF_VSREFPROJECTITEMS" };

        public static IReadOnlyCollection<SolutionItemSpecification> Parse(IDataObject dataObject)
        {
            var solutionExplorerFormat = SolutionExplorerFormats.FirstOrDefault(dataObject.GetDataPresent);
            if (solutionExplorerFormat != null && dataObject.GetData(solutionExplorerFormat) is MemoryStream stream)
                return ReadDropFilesStrings(stream.ToArray()).Select(ParseSolutionExplorerItem).Where(i => i != null).ToList();

            if (dataObject.GetData(DataFormats.FileDrop) is string[] paths)
                return paths.Select(i => new SolutionItemSpecification(GetPhysicalItemType(i), i)).ToList();

            return Array.Empty<SolutionItemSpecification>();
        }

        private static IEnumerable<string> ReadDropFilesStrings(byte[] dropFiles)
        {
            var offset = BitConverter.ToInt32(dropFiles, 0);
            return Encoding.Unicode.GetString(dropFiles, offset, dropFiles.Length - offset)
                .Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static SolutionItemSpecification ParseSolutionExplorerItem(string item)
        {
            var parts = item.Split('|');
            switch (parts.Length)
            {
                case 2:
                    return new SolutionItemSpecification(SolutionItemSpecificationType.Project, parts[1]);
                case 3:
                    return new SolutionItemSpecification(GetPhysicalItemType(parts[2]), parts[2].TrimEnd('\\'));
                default:
                    return null;
            }
        }

        private static SolutionItemSpecificationType GetPhysicalItemType(string path)
        {
            return path.EndsWith("\\") || Directory.Exists(path)
                ? SolutionItemSpecificationType.PhysicalFolder
                : path.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase)
                    ? SolutionItemSpecificationType.Project
                    : SolutionItemSpecificationType.PhysicalFile;
        }
    }
}
