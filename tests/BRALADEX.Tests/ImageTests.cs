/*
 * Covers image cutting, white-edge trimming, image-tag parsing and G-code number formatting.
 * Filled supplies solid 24bpp bitmaps as inputs for these tests.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Threading;
using Xunit;

namespace BRALADEX.Tests
{
    public class ImageTests
    {
        private static Bitmap Filled(int w, int h, Color color)
        {
            var bitmap = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }

        [Fact]
        public void CutterTakesAPanelOfZeroHeight() => UiThread.Run(() =>
        {
            using (var cutter = new ImageCutter { Size = new Size(100, 100) })
            {
                cutter.LoadImage(Filled(50, 50, Color.Black));
                cutter.Size = new Size(100, 0);
            }
        });

        [Fact]
        public void TrimmingAnAllWhiteImageGivesNull()
        {
            // An image that is entirely white leaves nothing after trimming, so the result must be
            // null.
            Assert.Null(ImageUtil.RemoveWhiteEdgeAndResize(Filled(20, 10, Color.White), 100, 100, false));
        }

        [Fact]
        public void ImageTagWrappedAcrossLinesIsSkipped()
        {
            // Only b.png and d.png close their src quote on the same line. The c.png tag is
            // dropped, even though d.png's alt wraps. Each path keeps only its file name, joined
            // to "p" with a backslash.
            var images = new NetImage("<img src=\"a/b.png\"\n<img src=\"a/c.png\n<img src=\"a/d.png\" alt=\"wrapped\n\">", "p");
            Assert.Equal(new[] { "p\\b.png", "p\\d.png" }, images.ImageCategory["Uncategorized"]);
        }

        [Fact]
        public void GcodeUsesPointsWhateverTheCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so "1,5" would appear if the outputer used the
            // thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var outputer = new GcodeOutputer(new RotarySetting());
                Assert.Equal("G0X1.5Y2.25\n", outputer.G0(1.5, 2.25));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
