/*
 * Read-only display data shared by Roslyn node view models: names, description, stereotype, and
 * static and accessibility values. The last two are nullable, so a node may leave them unset.
 */
using System.Diagnostics.CodeAnalysis;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    public interface ICommonRoslynNodeViewModel
    {
        string Name { get; }
        string FullName { get; }
        string Description { get; }
        string Stereotype { get; }
        bool? IsStatic { get; }
        ModelNodeAccessibility? Accessibility { get; }
    }
}
