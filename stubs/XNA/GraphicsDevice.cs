// Stand-in for XNA (Microsoft.Xna.Framework.Graphics): a "device" that draws with System.Drawing into a bitmap.
// Members marked "stand-in" are not XNA: the hosting control uses them to size the back buffer and show it.
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum PrimitiveType { TriangleList, TriangleStrip, LineList, LineStrip }
	public enum SurfaceFormat { Color, Single }
	public enum BufferUsage { None, WriteOnly }

	public interface IGraphicsDeviceService
	{
		GraphicsDevice GraphicsDevice { get; }
	}

	public class PresentationParameters
	{
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }
	}

	public struct Viewport
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public Viewport(int x, int y, int width, int height) : this() { X = x; Y = y; Width = width; Height = height; }
	}

	public class SamplerStateCollection
	{
		private readonly SamplerState[] states = new SamplerState[16];
		public SamplerState this[int index] { get { return states[index] ?? SamplerState.LinearClamp; } set { states[index] = value; } }
	}

	public class GraphicsDevice : IDisposable
	{
		private RenderTarget2D renderTarget;
		private VertexBuffer vertexBuffer;

		public GraphicsDevice(PresentationParameters parameters)
		{
			PresentationParameters = parameters;
			Reset(parameters);
		}

		public PresentationParameters PresentationParameters { get; private set; }
		public Viewport Viewport { get; set; }
		public Rectangle ScissorRectangle { get; set; }
		public BlendState BlendState { get; set; } = BlendState.Opaque;
		public DepthStencilState DepthStencilState { get; set; } = DepthStencilState.Default;
		public RasterizerState RasterizerState { get; set; } = RasterizerState.CullCounterClockwise;
		public SamplerStateCollection SamplerStates { get; } = new SamplerStateCollection();
		public bool IsDisposed { get; private set; }
		public event EventHandler<EventArgs> Disposing;

		/// <summary>stand-in: the bitmap the back buffer is drawn into.</summary>
		public System.Drawing.Bitmap BackBuffer { get; private set; }

		/// <summary>stand-in: the effect whose pass was applied last (used by DrawUserPrimitives).</summary>
		internal Effect AppliedEffect { get; set; }

		public void Reset(PresentationParameters parameters)
		{
			PresentationParameters = parameters;
			int w = Math.Max(1, parameters.BackBufferWidth), h = Math.Max(1, parameters.BackBufferHeight);
			if (BackBuffer == null || BackBuffer.Width != w || BackBuffer.Height != h)
			{
				BackBuffer?.Dispose();
				BackBuffer = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			}
			Viewport = new Viewport(0, 0, w, h);
			ScissorRectangle = new Rectangle(0, 0, w, h);
		}

		/// <summary>stand-in: the bitmap that is drawn into now (render target or back buffer).</summary>
		internal System.Drawing.Bitmap Target => renderTarget != null ? renderTarget.Bitmap : BackBuffer;

		/// <summary>stand-in: a Graphics on the current target, clipped to the viewport (and the scissor rectangle if enabled).</summary>
		internal System.Drawing.Graphics CreateGraphics(RasterizerState rasterizerState)
		{
			System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(Target);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			Viewport vp = Viewport;
			System.Drawing.Rectangle clip = new System.Drawing.Rectangle(vp.X, vp.Y, vp.Width, vp.Height);
			if ((rasterizerState ?? RasterizerState)?.ScissorTestEnable == true)
				clip.Intersect(new System.Drawing.Rectangle(ScissorRectangle.X, ScissorRectangle.Y, ScissorRectangle.Width, ScissorRectangle.Height));
			g.SetClip(clip);
			return g;
		}

		public void SetRenderTarget(RenderTarget2D target)
		{
			renderTarget = target;
			System.Drawing.Bitmap t = Target;
			Viewport = new Viewport(0, 0, t.Width, t.Height);
		}

		public void Clear(Color color)
		{
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(Target))
			{
				Viewport vp = Viewport;
				g.CompositingMode = CompositingMode.SourceCopy;
				using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B)))
					g.FillRectangle(brush, vp.X, vp.Y, vp.Width, vp.Height);
			}
		}

		public void SetVertexBuffer(VertexBuffer buffer) { vertexBuffer = buffer; }

		public void DrawPrimitives(PrimitiveType primitiveType, int vertexStart, int primitiveCount)
		{
			// Buffers holding any other vertex type draw nothing here, where XNA would draw them.
			if (vertexBuffer?.Data is VertexPositionColor[] data)
				DrawUserPrimitives(primitiveType, data, vertexStart, primitiveCount);
		}

		/// <summary>Draws coloured primitives through the World/View/Projection of the BasicEffect applied last; other effects' shaders can't run here, so their primitives are skipped.</summary>
		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
		{
			BasicEffect effect = AppliedEffect as BasicEffect;
			if (effect == null || !(vertexData is VertexPositionColor[] vertices))
				return;
			Matrix wvp = effect.World * effect.View * effect.Projection;
			Viewport vp = Viewport;
			Func<int, System.Drawing.PointF> project = i =>
			{
				Vector4 p = Vector4.Transform(new Vector4(vertices[i].Position, 1f), wvp);
				if (p.W != 0) { p.X /= p.W; p.Y /= p.W; }
				return new System.Drawing.PointF(vp.X + (p.X + 1f) / 2f * vp.Width, vp.Y + (1f - p.Y) / 2f * vp.Height);
			};
			Func<int, System.Drawing.Color> color = i =>
			{
				// TextureEnabled, LightingEnabled and FogEnabled are ignored: the colour comes
				// only from the vertex or from DiffuseColor, unlike XNA's BasicEffect.
				Color c = effect.VertexColorEnabled ? vertices[i].Color : new Color(effect.DiffuseColor);
				return System.Drawing.Color.FromArgb((int)(c.A * MathHelper.Clamp(effect.Alpha, 0, 1)), c.R, c.G, c.B);
			};
			using (System.Drawing.Graphics g = CreateGraphics(null))
			{
				for (int n = 0; n < primitiveCount; n++)
				{
					int[] idx;
					switch (primitiveType)
					{
						case PrimitiveType.LineList: idx = new[] { 2 * n, 2 * n + 1 }; break;
						case PrimitiveType.LineStrip: idx = new[] { n, n + 1 }; break;
						case PrimitiveType.TriangleList: idx = new[] { 3 * n, 3 * n + 1, 3 * n + 2 }; break;
						default: idx = new[] { n, n + 1, n + 2 }; break;
					}
					for (int k = 0; k < idx.Length; k++)
						idx[k] += vertexOffset;
					if (idx[idx.Length - 1] >= vertices.Length)
						break;
					// Each primitive is drawn in its first vertex's colour, whereas XNA blends the
					// vertex colours across it; no depth test or face culling is done, and
					// System.Drawing always blends by alpha whatever BlendState is set.
					if (idx.Length == 2)
					{
						using (var pen = new System.Drawing.Pen(color(idx[0])))
							g.DrawLine(pen, project(idx[0]), project(idx[1]));
					}
					else
					{
						using (var brush = new System.Drawing.SolidBrush(color(idx[0])))
							g.FillPolygon(brush, new[] { project(idx[0]), project(idx[1]), project(idx[2]) });
					}
				}
			}
		}

		public void Dispose()
		{
			if (IsDisposed)
				return;
			Disposing?.Invoke(this, EventArgs.Empty);
			IsDisposed = true;
			BackBuffer?.Dispose();
		}
	}

	public abstract class GraphicsResource : IDisposable
	{
		public GraphicsDevice GraphicsDevice { get; protected set; }
		public string Name { get; set; }
		public object Tag { get; set; }
		public bool IsDisposed { get; private set; }

		public void Dispose() { Dispose(true); }

		protected virtual void Dispose(bool disposing) { IsDisposed = true; }
	}

	public struct VertexPositionColor
	{
		public Vector3 Position;
		public Color Color;
		public VertexPositionColor(Vector3 position, Color color) { Position = position; Color = color; }
	}

	public class VertexBuffer : GraphicsResource
	{
		public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int vertexCount, BufferUsage usage)
		{
			GraphicsDevice = graphicsDevice;
			VertexCount = vertexCount;
		}

		public int VertexCount { get; private set; }
		internal Array Data { get; private set; }

		public void SetData<T>(T[] data) where T : struct { Data = (T[])data.Clone(); }
	}
}
