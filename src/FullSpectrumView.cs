/*
 * Draws a power spectrum as a filled, gradient-shaded curve with a dB and frequency grid on top.
 * SetData or SetTestSinus swaps in a new array under dataLock and calls Invalidate. OnPaint then
 * copies that array under the same lock and spreads its points evenly across the width. It maps dB
 * values linearly from -170 at the bottom to REF_LEVEL_DB at the top. Vertical grid spacing comes
 * from CurrentSampleRate.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SDR_DEV_APP
{
    internal class FullSpectrumView : UserControl
    {
        /// <summary>
        /// Top of the vertical scale: -170 + DISPLAY_RANGE_DB (180) = 10, so the trace and the grid
        /// share the same span.
        /// </summary>
        private const float REF_LEVEL_DB = 10.0f;
        private const float DISPLAY_RANGE_DB = 180.0f;

        private float[] spectrumData = Array.Empty<float>();
        /// <summary>
        /// Guards only the reference swap and read of spectrumData, so callers on other threads and
        /// OnPaint never see a half-assigned array.
        /// </summary>
        private readonly object dataLock = new();
        private double currentSampleRate = 48000.0;

        public double CurrentSampleRate
        {
            get => currentSampleRate;
            set
            {
                // The floor of 1000 Hz keeps the grid divisions by sampleRate finite and limits
                // how many 1 kHz lines get drawn; at 48000 Hz there are 49.
                currentSampleRate = Math.Max(1000, value);
                Invalidate();
            }
        }

        public Color SpectrumColor { get; set; } = Color.Yellow;

        public FullSpectrumView()
        {
            DoubleBuffered = true;
            BackColor = Color.Transparent;
        }

        /// <summary>
        /// Builds one point per pixel, or 256 if the control has no width yet, oscillating between
        /// -100 and -60 dB over the given number of periods.
        /// </summary>
        public void SetTestSinus(int periods = 8)
        {
            int w = Width > 0 ? Width : 256;
            var arr = new float[w];

            for (int i = 0; i < w; i++)
                arr[i] = -80f + 20f * (float)Math.Sin(i * 2.0 * Math.PI * periods / w);

            lock (dataLock)
            {
                spectrumData = arr;
            }
            Invalidate();
        }

        public void SetData(ReadOnlySpan<float> dbValues)
        {
            lock (dataLock)
            {
                // Copies the span, so the caller can reuse its buffer right after the call.
                spectrumData = dbValues.ToArray();
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int w = ClientSize.Width;
            int h = ClientSize.Height;
            if (w <= 1 || h <= 1) return;

            e.Graphics.Clear(BackColor);

            float[] data;
            lock (dataLock)
            {
                // Cloning lets drawing proceed without holding the lock while new data arrives.
                data = (float[])spectrumData.Clone();
            }

            // DrawLines and the closing polygon need at least two points.
            if (data.Length < 2) return;

            float scale = h / DISPLAY_RANGE_DB;
            int dataLength = data.Length;

            var points = new PointF[dataLength];

            // The shift and re-add cancel to normalized * w, except that w / 2 is integer
            // division: for w = 101 the last point lands at 50.5 + 50 = 100.5.
            for (int i = 0; i < dataLength; i++)
            {
                // Normalisation 0..1
                float normalized = (float)i / (dataLength - 1);

                // Décale pour avoir -0.5 .. +0.5 (zéro au centre)
                float x = (normalized - 0.5f) * w;

                // Ajoute w/2 pour décaler à droite d’un demi-largeur
                x += w / 2;

                // Example: h = 360 gives scale 2, so -80 dB maps to y = 360 - 90 * 2 = 180; the
                // result is clamped into 0..h-1.
                float y = h - ((data[i] - -170f) * scale);
                points[i] = new PointF(x, Math.Clamp(y, 0, h - 1));
            }

            using (var path = new GraphicsPath())
            {
                path.AddLines(points);
                // Drops from the last point to the bottom edge and back to the first, so the fill
                // covers everything under the trace.
                path.AddLine(points[^1].X, h, points[0].X, h);
                path.CloseFigure();

                // Alpha fades from 200 at the top to 80 at the bottom.
                using (var brush = new LinearGradientBrush(new RectangleF(0, 0, w, h), Color.FromArgb(200, SpectrumColor), Color.FromArgb(80, SpectrumColor), LinearGradientMode.Vertical))
                {
                    e.Graphics.FillPath(brush, path);
                }
            }

            using (var linePen = new Pen(SpectrumColor, 1f))
            {
                e.Graphics.DrawLines(linePen, points);
                // The grid is drawn after the trace, so it lies over the fill.
                DrawGridAndLabels(e.Graphics, w, h);
            }
        }

        private void DrawGridAndLabels(Graphics g, int width, int height)
        {
            using var font = new Font("Arial", 8f);
            using var textBrush = new SolidBrush(Color.White);
            using var gridPen = new Pen(Color.FromArgb(40, 255, 255, 255), 1f);

            // Grille horizontale
            for (int dB = -170; dB <= REF_LEVEL_DB; dB += 20)
            {
                // Uses the same dB-to-pixel mapping as the trace; the loop draws 10 lines from
                // -170 up to 10 dB, with 10 dB at y = 0.
                float y = height - ((dB - -170f) * (height / DISPLAY_RANGE_DB));
                g.DrawLine(gridPen, 0, y, width, y);

                string label = $"{dB} dB";
                var size = g.MeasureString(label, font);
                g.DrawString(label, font, textBrush, 2, y - size.Height / 2);
            }

            // Grille verticale : on la calcule en fonction de la fréquence du spectre
            double sampleRate = currentSampleRate;

            // On marque les fréquences à intervalles réguliers, ex : tous les 1 kHz
            double freqStep = 1000.0; // 1 kHz
            double maxFreq = sampleRate / 2;
            double minFreq = -sampleRate / 2;

            // x = freq / sampleRate * width + width / 2 puts -sampleRate/2 at the left edge and
            // +sampleRate/2 at the right edge.
            for (double freq = minFreq; freq <= maxFreq; freq += freqStep)
            {
                // calcul x en pixels
                float x = (float)(freq / sampleRate * width + width / 2);
                g.DrawLine(gridPen, x, 0, x, height);
            }

            // Affichage des labels des fréquences (tous les 10 kHz pour pas surcharger)
            double[] labelFreqs = new double[] { -20000, -10000, 0, 10000, 20000 };

            // Example: sampleRate 48000 and width 480 place the 20000 label at x = 200 + 240 =
            // 440.
            foreach (var freq in labelFreqs)
            {
                float x = (float)(freq / sampleRate * width + width / 2);

                string label;
                // A tolerance test rather than equality gives zero the bare label "0".
                if (Math.Abs(freq) < 1e-6)
                    label = "0";
                else if (freq > 0)
                    label = $"+{freq / 1000:F0}k";
                else
                    label = $"{freq / 1000:F0}k";

                var size = g.MeasureString(label, font);
                g.DrawString(label, font, textBrush, x - size.Width / 2, height - size.Height - 2);
            }
        }
    }
}
