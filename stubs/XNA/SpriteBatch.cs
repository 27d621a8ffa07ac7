// Stand-in for XNA (Microsoft.Xna.Framework.Graphics): SpriteBatch and SpriteFont drawing with System.Drawing
// into the device's current target. Custom effects given to Begin can't run here; sprites are drawn plain.
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }

	[Flags]
	public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }

	public class SpriteFont
	{
		private static readonly System.Drawing.Graphics measure = System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(1, 1));

		/// <summary>stand-in: a sprite font made from a system font of the given size (points).</summary>
		public SpriteFont(float size)
		{
			Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, Math.Max(1f, size), System.Drawing.GraphicsUnit.Point);
			LineSpacing = (int)Math.Ceiling(Font.GetHeight(96f));
		}

		/// <summary>stand-in: the system font drawn with.</summary>
		public System.Drawing.Font Font { get; private set; }
		public int LineSpacing { get; set; }

		public Vector2 MeasureString(string text)
		{
			if (string.IsNullOrEmpty(text))
				return Vector2.Zero;
			string[] lines = text.Replace("\r", "").Split('\n');
			float width;
			lock (measure)
				width = lines.Max(l => l.Length == 0 ? 0f : measure.MeasureString(l, Font, int.MaxValue, System.Drawing.StringFormat.GenericTypographic).Width);
			return new Vector2(width, lines.Length * LineSpacing);
		}

		public Vector2 MeasureString(StringBuilder text) => MeasureString(text?.ToString());
	}

	public class SpriteBatch : GraphicsResource
	{
		private readonly List<KeyValuePair<float, Action<System.Drawing.Graphics>>> items = new List<KeyValuePair<float, Action<System.Drawing.Graphics>>>();
		private SpriteSortMode sortMode;
		private BlendState blendState;
		private SamplerState samplerState;
		private RasterizerState rasterizerState;
		private Matrix transform;
		private bool begun;

		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			GraphicsDevice = graphicsDevice;
		}

		/// <summary>
		/// Only the sort mode, the blend, sampler and rasterizer states and the matrix are kept;
		/// depthStencilState is ignored. Immediate is queued and drawn at End like Deferred, unlike
		/// XNA, which draws each sprite at once, and Texture keeps call order where XNA groups by
		/// texture.
		/// </summary>
		public void Begin(SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null, SamplerState samplerState = null,
			DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, Effect effect = null, Matrix? transformMatrix = null)
		{
			if (begun)
				throw new InvalidOperationException("Begin cannot be called again until End has been successfully called.");
			begun = true;
			this.sortMode = sortMode;
			this.blendState = blendState ?? BlendState.AlphaBlend;
			this.samplerState = samplerState ?? SamplerState.LinearClamp;
			this.rasterizerState = rasterizerState ?? RasterizerState.CullCounterClockwise;
			transform = transformMatrix ?? Matrix.Identity;
			items.Clear();
		}

		public void End()
		{
			if (!begun)
				throw new InvalidOperationException("Begin must be called before calling End.");
			begun = false;
			IEnumerable<KeyValuePair<float, Action<System.Drawing.Graphics>>> ordered = items;
			if (sortMode == SpriteSortMode.BackToFront)
				ordered = items.OrderByDescending(i => i.Key);
			else if (sortMode == SpriteSortMode.FrontToBack)
				ordered = items.OrderBy(i => i.Key);
			using (System.Drawing.Graphics g = GraphicsDevice.CreateGraphics(rasterizerState))
			{
				Viewport vp = GraphicsDevice.Viewport;
				g.TranslateTransform(vp.X, vp.Y);
				// Only the 2D affine part of the matrix is applied; XNA uses the whole matrix, so
				// its Z and projective terms have no effect here.
				g.MultiplyTransform(new System.Drawing.Drawing2D.Matrix(transform.M11, transform.M12, transform.M21, transform.M22, transform.M41, transform.M42));
				bool point = samplerState.Filter == TextureFilter.Point;
				g.InterpolationMode = point ? InterpolationMode.NearestNeighbor : InterpolationMode.Bilinear;
				g.PixelOffsetMode = PixelOffsetMode.Half;
				foreach (var item in ordered.ToList())
				{
					GraphicsState state = g.Save();
					item.Value(g);
					g.Restore(state);
				}
			}
			items.Clear();
		}

		private void Add(float depth, Action<System.Drawing.Graphics> draw)
		{
			if (!begun)
				throw new InvalidOperationException("Begin must be called before calling Draw.");
			items.Add(new KeyValuePair<float, Action<System.Drawing.Graphics>>(depth, draw));
		}

		/// <summary>The tint as a straight-alpha System.Drawing colour (XNA colours are premultiplied unless the blend state is NonPremultiplied).</summary>
		private System.Drawing.Color Straight(Color c)
		{
			// The blend state only decides whether the tint is unpremultiplied; Additive and
			// Opaque still draw with ordinary alpha compositing here, unlike XNA.
			if (blendState == BlendState.NonPremultiplied || c.A == 0 || c.A == 255)
				return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
			return System.Drawing.Color.FromArgb(c.A, Math.Min(255, c.R * 255 / c.A), Math.Min(255, c.G * 255 / c.A), Math.Min(255, c.B * 255 / c.A));
		}

		private static void Place(System.Drawing.Graphics g, Vector2 position, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float width, float height)
		{
			g.TranslateTransform(position.X, position.Y);
			if (rotation != 0f)
				g.RotateTransform(MathHelper.ToDegrees(rotation));
			// A zero scale becomes 0.0001 here, leaving a near-invisible sprite where XNA draws
			// nothing.
			g.ScaleTransform(scale.X == 0 ? 0.0001f : scale.X, scale.Y == 0 ? 0.0001f : scale.Y);
			g.TranslateTransform(-origin.X, -origin.Y);
			if ((effects & SpriteEffects.FlipHorizontally) != 0)
			{
				g.TranslateTransform(width, 0);
				g.ScaleTransform(-1, 1);
			}
			if ((effects & SpriteEffects.FlipVertically) != 0)
			{
				g.TranslateTransform(0, height);
				g.ScaleTransform(1, -1);
			}
		}

		private void DrawTexture(System.Drawing.Graphics g, Texture2D texture, System.Drawing.RectangleF dest, Rectangle? source, Color color)
		{
			System.Drawing.Color tint = Straight(color);
			if (tint.A == 0 || texture == null)
				return;
			if (texture.SolidColor.HasValue)
			{
				System.Drawing.Color s = texture.SolidColor.Value;
				using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(s.A * tint.A / 255, s.R * tint.R / 255, s.G * tint.G / 255, s.B * tint.B / 255)))
					g.FillRectangle(brush, dest);
				return;
			}
			Rectangle src = source ?? texture.Bounds;
			using (var attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(new ColorMatrix(new[]
				{
					new[] { tint.R / 255f, 0, 0, 0, 0 }, new[] { 0, tint.G / 255f, 0, 0, 0 }, new[] { 0, 0, tint.B / 255f, 0, 0 },
					new[] { 0, 0, 0, tint.A / 255f, 0 }, new[] { 0f, 0, 0, 0, 1 }
				}));
				g.DrawImage(texture.Bitmap, new[] { dest.Location, new System.Drawing.PointF(dest.Right, dest.Top), new System.Drawing.PointF(dest.Left, dest.Bottom) },
					new System.Drawing.RectangleF(src.X, src.Y, src.Width, src.Height), System.Drawing.GraphicsUnit.Pixel, attributes);
			}
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) => Draw(texture, destinationRectangle, null, color);

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
		{
			// texture is not checked for null here; XNA throws ArgumentNullException, while this
			// overload just skips a null texture when drawn.
			Add(0f, g => DrawTexture(g, texture, new System.Drawing.RectangleF(destinationRectangle.X, destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height), sourceRectangle, color));
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
		{
			Rectangle src = sourceRectangle ?? texture.Bounds;
			Vector2 scale = new Vector2(src.Width == 0 ? 0 : (float)destinationRectangle.Width / src.Width, src.Height == 0 ? 0 : (float)destinationRectangle.Height / src.Height);
			Draw(texture, new Vector2(destinationRectangle.X, destinationRectangle.Y), sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
		}

		public void Draw(Texture2D texture, Vector2 position, Color color) => Draw(texture, position, null, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) => Draw(texture, position, sourceRectangle, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
			=> Draw(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale), effects, layerDepth);

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			Add(layerDepth, g =>
			{
				Rectangle src = sourceRectangle ?? texture.Bounds;
				Place(g, position, rotation, origin, scale, effects, src.Width, src.Height);
				DrawTexture(g, texture, new System.Drawing.RectangleF(0, 0, src.Width, src.Height), sourceRectangle, color);
			});
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
			=> DrawString(spriteFont, text, position, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);

		public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color)
			=> DrawString(spriteFont, text?.ToString(), position, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
			=> DrawString(spriteFont, text, position, color, rotation, origin, new Vector2(scale), effects, layerDepth);

		public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
			=> DrawString(spriteFont, text?.ToString(), position, color, rotation, origin, new Vector2(scale), effects, layerDepth);

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			if (spriteFont == null)
				throw new ArgumentNullException(nameof(spriteFont));
			if (text == null)
				throw new ArgumentNullException(nameof(text));
			// Any character is drawn with the system font; XNA throws for a character the sprite
			// font lacks unless it has a default character.
			Add(layerDepth, g =>
			{
				System.Drawing.Color tint = Straight(color);
				if (tint.A == 0)
					return;
				Vector2 size = spriteFont.MeasureString(text);
				Place(g, position, rotation, origin, scale, effects, size.X, size.Y);
				using (var brush = new System.Drawing.SolidBrush(tint))
				{
					string[] lines = text.Replace("\r", "").Split('\n');
					for (int i = 0; i < lines.Length; i++)
						g.DrawString(lines[i], spriteFont.Font, brush, 0, i * spriteFont.LineSpacing, System.Drawing.StringFormat.GenericTypographic);
				}
			});
		}
	}
}
