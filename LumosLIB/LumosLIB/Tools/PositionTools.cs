using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosLIB.Tools
{
    public static class PositionTools
    {
        /// <summary>
        /// The position of each of <paramref name="deviceCount"/> devices: spread evenly from the first to the last value
        /// (one device takes the first value). Empty if there is no value.
        /// </summary>
        public static Position[] FanPositions(Position[] values, int deviceCount)
        {
            if (values == null || values.Length == 0)
                return new Position[0];
            Position first = values[0], last = values[values.Length - 1];
            int n = Math.Max(1, deviceCount);
            return Enumerable.Range(0, n).Select(i =>
            {
                double t = n == 1 ? 0d : i / (double)(n - 1);
                return new Position(first.Pan + (last.Pan - first.Pan) * t, first.Tilt + (last.Tilt - first.Tilt) * t);
            }).ToArray();
        }

        /// <summary>
        /// Draws a fanned position into <paramref name="bounds"/>: a frame with centre lines in <paramref name="foreColor"/>,
        /// a dot for each device in <paramref name="fanColor"/> and the first device's dot in <paramref name="mainDotColor"/>.
        /// Pan runs left to right, tilt bottom to top, from <paramref name="lowerBound"/> to <paramref name="upperBound"/>.
        /// </summary>
        public static void DrawPositionFannedValue(PositionFannedValue value, Graphics g, Rectangle bounds, Position upperBound, Position lowerBound,
            int deviceCount, Color foreColor, Color mainDotColor, Color fanColor, float lineWidth, float dotRadius)
        {
            if (g == null || bounds.Width <= 2 || bounds.Height <= 2)
                return;
            var area = new RectangleF(bounds.X + 0.5f, bounds.Y + 0.5f, bounds.Width - 1.5f, bounds.Height - 1.5f);
            SmoothingMode mode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var pen = new Pen(foreColor, lineWidth))
            {
                g.DrawRectangle(pen, area.X, area.Y, area.Width, area.Height);
                g.DrawLine(pen, area.Left + area.Width / 2f, area.Top, area.Left + area.Width / 2f, area.Bottom);
                g.DrawLine(pen, area.Left, area.Top + area.Height / 2f, area.Right, area.Top + area.Height / 2f);
            }
            Position[] devices = value == null ? new Position[0] : FanPositions(value.TypedValues, deviceCount);
            using (var fan = new SolidBrush(fanColor))
            using (var main = new SolidBrush(mainDotColor))
                for (int i = devices.Length - 1; i >= 0; i--)
                {
                    PointF p = PointOf(devices[i], area, upperBound, lowerBound);
                    g.FillEllipse(i == 0 ? main : fan, p.X - dotRadius, p.Y - dotRadius, 2 * dotRadius, 2 * dotRadius);
                }
            g.SmoothingMode = mode;
        }

        private static PointF PointOf(Position p, RectangleF area, Position upper, Position lower)
        {
            return new PointF(area.Left + (float)(Fraction(p.Pan, lower.Pan, upper.Pan) * area.Width),
                area.Bottom - (float)(Fraction(p.Tilt, lower.Tilt, upper.Tilt) * area.Height));
        }

        private static double Fraction(double v, double min, double max)
        {
            return max == min ? 0.5d : Math.Max(0d, Math.Min(1d, (v - min) / (max - min)));
        }
    }
}
