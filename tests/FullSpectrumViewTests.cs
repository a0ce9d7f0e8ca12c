/*
 * Checks FullSpectrumView by rendering it into bitmaps and reading pixels. Each test sizes a view,
 * feeds it through SetData, SetTestSinus or CurrentSampleRate, paints it with Render and then
 * inspects columns or areas. TraceRow finds where a level was drawn, and Any tests a rectangle for
 * traces of grid lines or label text.
 */
using System;
using System.Drawing;
using Xunit;

namespace SDR_DEV_APP.Tests
{
    public class FullSpectrumViewTests
    {
        // 180 px high: one pixel a dB, so a level L lands on row 180 - (L + 170).
        private static FullSpectrumView View(int width = 180, int height = 180) => new() { Size = new Size(width, height) };

        /// <summary>
        /// Uses the view's size at call time, so a width set after the data still shapes the
        /// drawing.
        /// </summary>
        private static Bitmap Render(FullSpectrumView view)
        {
            var bmp = new Bitmap(view.Width, view.Height);
            view.DrawToBitmap(bmp, new Rectangle(0, 0, view.Width, view.Height));
            return bmp;
        }

        // The trace is the opaque line in SpectrumColor (a grid line over it only tints it);
        // the fill under it is translucent and the cleared background is transparent.
        private static bool IsTrace(Color p, Color c) =>
            p.A == 255 && Math.Abs(p.R - c.R) < 60 && Math.Abs(p.G - c.G) < 60 && Math.Abs(p.B - c.B) < 60;

        /// <summary>
        /// Returns the first row from the top in column x that counts as trace, or -1; the fill
        /// below is translucent, so the first hit is the line itself.
        /// </summary>
        private static int TraceRow(Bitmap bmp, int x, Color c)
        {
            for (int y = 0; y < bmp.Height; y++)
                if (IsTrace(bmp.GetPixel(x, y), c)) return y;
            return -1;
        }

        private static bool Any(Bitmap bmp, Rectangle area, Func<Color, bool> test)
        {
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (test(bmp.GetPixel(x, y))) return true;
            return false;
        }

        /// <summary>
        /// Near-white opaque pixels count as label text; yellow fails here because its blue channel
        /// is low.
        /// </summary>
        private static bool IsText(Color p) => p.A > 200 && p.R > 200 && p.G > 200 && p.B > 200;

        [Fact]
        public void SetData_PlotsLevelsOnTheirRowsWithFillGridAndLabels()
        {
            var view = View();
            view.SetData(new float[] { -40f, -40f });
            var bmp = Render(view);

            // -40 dB lands on row 180 - (-40 + 170) = 50; column 91 is mid-width, clear of both
            // ends.
            Assert.Equal(50, TraceRow(bmp, 91, Color.Yellow));
            // Above the trace the background stays fully transparent.
            Assert.Equal(0, bmp.GetPixel(91, 45).A);
            // Below the trace the fill is partly transparent and yellowish.
            var fill = bmp.GetPixel(91, 130);
            Assert.InRange(fill.A, 1, 254);
            Assert.True(fill.R > 200 && fill.G > 200 && fill.B < 60);
            // The -30 dB grid line above the trace, and the dB labels.
            Assert.Equal(40, bmp.GetPixel(91, 40).A);
            Assert.True(Any(bmp, new Rectangle(0, 0, 30, 140), IsText));
        }

        [Fact]
        public void SetData_EmptyOrSingleValue_LeavesOnlyTheBackground()
        {
            foreach (var data in new[] { new float[0], new float[] { -80f } })
            {
                var view = View();
                view.SetData(data);
                // With fewer than two points nothing is drawn, not even grid or labels, so every
                // pixel stays transparent.
                Assert.False(Any(Render(view), new Rectangle(0, 0, 180, 180), p => p.A != 0));
            }
        }

        [Fact]
        public void SetData_LevelsOutOfRange_AreHeldOnTheEdgeRows()
        {
            var view = View();
            view.SetData(new float[] { 50f, 50f });
            // +50 dB would map to row 180 - 220 = -40 and is held on row 0.
            Assert.Equal(0, TraceRow(Render(view), 91, Color.Yellow));
            view.SetData(new float[] { -250f, -250f });
            // -250 dB would map to row 260 and is held on the last row, 179.
            Assert.Equal(179, TraceRow(Render(view), 91, Color.Yellow));
        }

        [Fact]
        public void SetTestSinus_BeforeLayout_Draws256PointSineAroundMinus80Db()
        {
            // No width yet: 256 points, which at width 255 land one to a column.
            var view = View(0);
            view.SetTestSinus(2);
            view.Width = 255;
            var bmp = Render(view);

            // Row 70 is -60 dB and row 110 is -100 dB, so the sine swings 20 dB either side of
            // -80; two periods over 256 columns put peaks at 32 and 160, troughs at 96 and 224.
            Assert.Equal(70, TraceRow(bmp, 32, Color.Yellow));
            Assert.Equal(110, TraceRow(bmp, 96, Color.Yellow));
            Assert.Equal(70, TraceRow(bmp, 160, Color.Yellow));
            Assert.Equal(110, TraceRow(bmp, 224, Color.Yellow));
        }

        [Fact]
        public void CurrentSampleRate_PlacesFrequencyGridAndLabels()
        {
            // 80 kHz over 400 px: a grid line every 5 px, labels every 50 px from the centre.
            var view = View(400, 180);
            view.CurrentSampleRate = 80000;
            // At -170 dB the trace sits at the bottom, so row 30 holds only grid pixels.
            view.SetData(new float[] { -170f, -170f });
            var bmp = Render(view);

            // 80000 / 400 = 200 Hz per pixel, so every 5th column is a 1 kHz line; starting at 50
            // keeps clear of the dB labels on the left.
            for (int x = 50; x < 400; x++)
                Assert.Equal(x % 5 == 0, bmp.GetPixel(x, 30).A != 0);
            for (int x = 100; x <= 300; x += 50)
            {
                // Columns 100 to 300 are 0, 10 and 20 kHz either side of the centre at 200; text
                // must sit within 3 px of each and not 22 to 28 px to its right.
                Assert.True(Any(bmp, new Rectangle(x - 3, 150, 6, 30), IsText));
                Assert.False(Any(bmp, new Rectangle(x + 22, 150, 6, 30), IsText));
            }
        }

        [Fact]
        public void CurrentSampleRate_UnderOneKilohertz_IsHeldAt1000()
        {
            var view = View();
            view.CurrentSampleRate = 10;
            Assert.Equal(1000, view.CurrentSampleRate);
        }

        [Fact]
        public void SpectrumColor_ColoursTheTrace()
        {
            var view = View();
            view.SpectrumColor = Color.Red;
            view.SetData(new float[] { -40f, -40f });
            Assert.Equal(50, TraceRow(Render(view), 91, Color.Red));
        }
    }
}
