/*
 * Encodes a bitmap source as a single-frame PNG and writes it into the caller's stream at the
 * stream's current position.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Lorvaren.Util.UI.Wpf.Imaging
{
    public static class BitmapSourceExtensions
    {
        public static void ToPng(this BitmapSource bitmapSource, Stream stream)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(stream);
        }
    }
}
