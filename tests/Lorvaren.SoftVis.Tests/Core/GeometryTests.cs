using System.Globalization;
using System.Linq;
using System.Threading;
using Lorvaren.SoftVis.Geometry;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Core
{
    public class GeometryTests
    {
        [Fact]
        public void Union_SkipsUndefined_AndMarginAndMinSizeKeepUndefined()
        {
            var union = new[] { new Rect2D(0, 0, 10, 10), Rect2D.Undefined, new Rect2D(5, -5, 20, 8) }.Union();

            Assert.Equal(new Rect2D(0, -5, 20, 10), union);
            Assert.True(Enumerable.Empty<Rect2D>().Union().IsUndefined());
            Assert.True(Rect2D.Undefined.WithMargin(new Margin(5)).WithMinSize(new Size2D(100, 50)).IsUndefined());
            Assert.Equal(new Rect2D(-5, -10, 95, 40), union.WithMargin(new Margin(5)).WithMinSize(new Size2D(100, 50)));
        }

        [Fact]
        public void TextForm_RoundTrips_InAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var point = new Point2D(0.1, -12345.678901234567);
                Assert.Equal(point, Point2D.Parse(point.ToString()));
                Assert.Equal(new Size2D(1.5, 2), Size2D.Parse(new Size2D(1.5, 2).ToString()));
                Assert.Equal(new Vector2D(-3, 0.25), Vector2D.Parse(new Vector2D(-3, 0.25).ToString()));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
