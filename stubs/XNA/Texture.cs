// Stand-in for XNA (Microsoft.Xna.Framework.Graphics): textures kept as System.Drawing bitmaps.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public abstract class Texture : GraphicsResource
	{
	}

	public class Texture2D : Texture
	{
		private System.Drawing.Bitmap bitmap;

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height) : this(graphicsDevice, width, height, false, SurfaceFormat.Color) { }

		/// <summary>
		/// mipmap and format are ignored; the pixels are always 32-bit ARGB.
		/// </summary>
		public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipmap, SurfaceFormat format)
		{
			GraphicsDevice = graphicsDevice;
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public Rectangle Bounds => new Rectangle(0, 0, Width, Height);

		/// <summary>stand-in: the pixels (transparent until set).</summary>
		internal System.Drawing.Bitmap Bitmap => bitmap ?? (bitmap = new System.Drawing.Bitmap(Math.Max(1, Width), Math.Max(1, Height), PixelFormat.Format32bppArgb));

		/// <summary>stand-in: the single colour of a 1x1 texture, to fill rectangles without scaling a bitmap.</summary>
		internal System.Drawing.Color? SolidColor { get; private set; }

		/// <summary>
		/// Only Color and float elements set pixels; any other element type leaves them
		/// transparent, unlike XNA, which copies raw struct data in the texture's format.
		/// </summary>
		public void SetData<T>(T[] data) where T : struct
		{
			int[] argb = new int[Width * Height];
			for (int i = 0; i < argb.Length && i < data.Length; i++)
			{
				object value = data[i];
				if (value is Color c)
				{
					// XNA colours are premultiplied; the bitmap keeps straight alpha
					int a = c.A;
					argb[i] = a == 0 ? 0 : System.Drawing.Color.FromArgb(a, Math.Min(255, c.R * 255 / a), Math.Min(255, c.G * 255 / a), Math.Min(255, c.B * 255 / a)).ToArgb();
				}
				else if (value is float f)
				{
					int v = (int)(MathHelper.Clamp(f, 0, 1) * 255);
					argb[i] = System.Drawing.Color.FromArgb(255, v, v, v).ToArgb();
				}
			}
			BitmapData bd = Bitmap.LockBits(new System.Drawing.Rectangle(0, 0, Bitmap.Width, Bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			for (int y = 0; y < Height; y++)
				Marshal.Copy(argb, y * Width, bd.Scan0 + y * bd.Stride, Width);
			Bitmap.UnlockBits(bd);
			SolidColor = argb.Length == 1 ? System.Drawing.Color.FromArgb(argb[0]) : (System.Drawing.Color?)null;
		}

		public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
		{
			using (var image = new System.Drawing.Bitmap(stream))
			{
				Texture2D texture = new Texture2D(graphicsDevice, image.Width, image.Height);
				using (var g = System.Drawing.Graphics.FromImage(texture.Bitmap))
					g.DrawImage(image, 0, 0, image.Width, image.Height);
				return texture;
			}
		}

		protected override void Dispose(bool disposing)
		{
			bitmap?.Dispose();
			base.Dispose(disposing);
		}
	}

	public class RenderTarget2D : Texture2D
	{
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height) : base(graphicsDevice, width, height) { }
	}
}
