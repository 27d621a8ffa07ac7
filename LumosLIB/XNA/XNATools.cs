using System;
using XnaColor = Microsoft.Xna.Framework.Color;
using XnaRectangle = Microsoft.Xna.Framework.Rectangle;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;

namespace LumosLIB.XNA
{
	/// <summary>Conversions between Windows Forms and XNA geometry and colours.</summary>
	public static class XNATools
	{
		/// <summary>The smallest whole-pixel rectangle that covers the given one.</summary>
		public static System.Drawing.Rectangle ToRectangle(this System.Drawing.RectangleF r)
		{
			int left = (int)Math.Floor(r.Left), top = (int)Math.Floor(r.Top);
			return new System.Drawing.Rectangle(left, top, (int)Math.Ceiling(r.Right) - left, (int)Math.Ceiling(r.Bottom) - top);
		}

		public static System.Drawing.Rectangle ToRectangle(this XnaRectangle r) => new System.Drawing.Rectangle(r.X, r.Y, r.Width, r.Height);

		public static XnaRectangle ToXnaRectangle(this System.Drawing.Rectangle r) => new XnaRectangle(r.X, r.Y, r.Width, r.Height);

		public static XnaRectangle ToXnaRectangle(this System.Drawing.RectangleF r) => ToXnaRectangle(ToRectangle(r));

		/// <summary>The rectangle enlarged by <paramref name="by"/> on every side.</summary>
		public static XnaRectangle Grow(this XnaRectangle r, int by) => new XnaRectangle(r.X - by, r.Y - by, r.Width + 2 * by, r.Height + 2 * by);

		public static System.Drawing.Rectangle Grow(this System.Drawing.Rectangle r, int by) => new System.Drawing.Rectangle(r.X - by, r.Y - by, r.Width + 2 * by, r.Height + 2 * by);

		public static System.Drawing.RectangleF Grow(this System.Drawing.RectangleF r, float by) => new System.Drawing.RectangleF(r.X - by, r.Y - by, r.Width + 2 * by, r.Height + 2 * by);

		/// <summary>The whole-pixel point of a position (fractions are cut off).</summary>
		public static System.Drawing.Point ToPoint(this XnaVector2 v) => new System.Drawing.Point((int)v.X, (int)v.Y);

		public static XnaVector2 ToVector2(this System.Drawing.Point p) => new XnaVector2(p.X, p.Y);

		public static XnaColor FromWindowsColor(this System.Drawing.Color c) => new XnaColor(c.R, c.G, c.B, c.A);
	}
}
