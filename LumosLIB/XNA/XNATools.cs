using System;
using XnaColor = Microsoft.Xna.Framework.Color;
using XnaRectangle = Microsoft.Xna.Framework.Rectangle;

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

		public static XnaColor FromWindowsColor(this System.Drawing.Color c) => new XnaColor(c.R, c.G, c.B, c.A);
	}
}
