using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Lorvaren.Util.Progress;

namespace Lorvaren.SoftVis.UI.Wpf
{
    /// <summary>
    /// Renders a diagram UI into a bitmap.
    /// </summary>
    public interface IDiagramImageCreator
    {
        Task<BitmapSource> CreateDiagramImageAsync(double dpi, double margin, IProgress<StepProgress> progress, CancellationToken cancellationToken);
    }

    public static class WpfDiagramUiServiceExtensions
    {
        /// <summary>
        /// Throws InvalidCastException for a diagram UI that cannot render images.
        /// </summary>
        public static Task<BitmapSource> CreateDiagramImageAsync(this IWpfDiagramUiService diagramUiService,
            double dpi, double margin, IProgress<StepProgress> progress, CancellationToken cancellationToken)
        {
            return ((IDiagramImageCreator)diagramUiService).CreateDiagramImageAsync(dpi, margin, progress, cancellationToken);
        }
    }
}
