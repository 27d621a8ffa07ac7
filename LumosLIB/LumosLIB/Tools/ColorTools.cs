using System.Drawing;
using System.Linq;

namespace LumosLIB.Tools
{
    /// <summary>
    /// Helpers for Windows colours: comparing, blending and converting them for the XNA views.
    /// </summary>
    public static class ColorTools
    {
        /// <summary>
        /// Whether both colours have the same alpha, red, green and blue (names and known-colour flags don't count).
        /// </summary>
        public static bool ColorsEqual(Color a, Color b)
        {
            return a.ToArgb() == b.ToArgb();
        }

        /// <summary>
        /// The mix of <paramref name="color"/> (weight <paramref name="amount"/>, 0 to 1) and <paramref name="backColor"/> (the rest).
        /// </summary>
        public static Color Blend(Color color, Color backColor, double amount)
        {
            amount = amount < 0 ? 0 : (amount > 1 ? 1 : amount);
            return Color.FromArgb(
                (int)(color.A * amount + backColor.A * (1 - amount)),
                (int)(color.R * amount + backColor.R * (1 - amount)),
                (int)(color.G * amount + backColor.G * (1 - amount)),
                (int)(color.B * amount + backColor.B * (1 - amount)));
        }

        public static Microsoft.Xna.Framework.Color ToXnaColor(this Color color)
        {
            return new Microsoft.Xna.Framework.Color(color.R, color.G, color.B, color.A);
        }

        /// <summary>The color of a value: a Color, an ARGB number, a LumosColor or (if <paramref name="parseStrings"/>) a color name or "#RRGGBB".</summary>
        public static bool TryConvertToColor(object value, out Color color, bool parseStrings)
        {
            color = Color.Empty;
            if (value is Color c) { color = c; return true; }
            if (value is int argb) { color = Color.FromArgb(argb); return true; }
            if (value is org.symefen.lumos.Kernel.PropertyType.LumosColor lc) { color = lc.ColorValue; return true; }
            if (parseStrings && value is string s && s.Trim().Length > 0)
            {
                try
                {
                    color = ColorTranslator.FromHtml(s.Trim());
                    return true;
                }
                catch (System.Exception e) when (e is System.FormatException || e is System.ArgumentException)
                {
                    return false;
                }
            }
            return false;
        }

        public static Color? TryConvertToColor(this object value)
        {
            Color c;
            return TryConvertToColor(value, out c, true) ? c : (Color?)null;
        }

        /// <summary>
        /// Fills <paramref name="bounds"/> with the colours as a gradient from left to right (one colour: plain);
        /// <paramref name="positions"/> (0 to 1, one per colour) place them, evenly spread if null.
        /// </summary>
        public static void DrawColorValues(Color[] colors, float[] positions, Graphics g, Rectangle bounds, Color? border)
        {
            if (colors == null || colors.Length == 0 || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            if (colors.Length == 1)
            {
                using (var b = new SolidBrush(colors[0]))
                    g.FillRectangle(b, bounds);
            }
            else
            {
                using (var b = new System.Drawing.Drawing2D.LinearGradientBrush(bounds, colors[0], colors[colors.Length - 1], System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
                {
                    float[] pos = positions != null && positions.Length == colors.Length
                        ? positions
                        : System.Linq.Enumerable.Range(0, colors.Length).Select(i => i / (float)(colors.Length - 1)).ToArray();
                    b.InterpolationColors = new System.Drawing.Drawing2D.ColorBlend { Colors = colors, Positions = pos };
                    g.FillRectangle(b, bounds);
                }
            }
            if (border.HasValue)
                using (var p = new Pen(border.Value))
                    g.DrawRectangle(p, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        }

        public static void DrawColorFannedValue(LumosLIB.Kernel.Scene.Fanning.ColorFannedValue value, Graphics g, Rectangle bounds)
        {
            if (value == null)
                return;
            DrawColorValues(value.TypedValues.Where(c => c != null).Select(c => c.ColorValue).ToArray(), null, g, bounds, null);
        }

        public static void DrawColorTempFannedValue(LumosLIB.Kernel.Scene.Fanning.ColorTempNumericFannedValue value, Graphics g, Rectangle bounds)
        {
            if (value == null)
                return;
            DrawColorValues(value.TypedValues.Where(c => c != null).Select(c => KelvinToColor(c.Value)).ToArray(), null, g, bounds, null);
        }

        /// <summary>The colour of a black body at the temperature (approximation for 1000 K to 40000 K).</summary>
        public static Color KelvinToColor(double kelvin)
        {
            double t = System.Math.Max(1000, System.Math.Min(40000, kelvin)) / 100.0;
            double r, gr, b;
            if (t <= 66)
            {
                r = 255;
                gr = 99.4708025861 * System.Math.Log(t) - 161.1195681661;
                b = t <= 19 ? 0 : 138.5177312231 * System.Math.Log(t - 10) - 305.0447927307;
            }
            else
            {
                r = 329.698727446 * System.Math.Pow(t - 60, -0.1332047592);
                gr = 288.1221695283 * System.Math.Pow(t - 60, -0.0755148492);
                b = 255;
            }
            System.Func<double, int> clamp = v => (int)System.Math.Max(0, System.Math.Min(255, v));
            return Color.FromArgb(clamp(r), clamp(gr), clamp(b));
        }
    }
}
