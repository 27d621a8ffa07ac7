// Stand-in for the PrettyLines line library (PrettyLinesLib): only what the XNA input view calls. A curve is a cubic
// bezier with horizontal tangents, drawn as a strip of triangles through a BasicEffect.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrettyLinesLib
{
	/// <summary>A line that can draw itself in world coordinates.</summary>
	public interface I2DLine
	{
		Color Color { get; }
		float Thickness { get; }
		/// <summary>The points along the line.</summary>
		IReadOnlyList<Vector2> Points { get; }
		void Draw(Matrix transformMatrix);
	}

	public class LineFactory
	{
		private const int SEGMENTS = 24;
		private readonly GraphicsDevice graphicsDevice;
		private readonly BasicEffect effect;

		public LineFactory(GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice ?? throw new ArgumentNullException(nameof(graphicsDevice));
			effect = new BasicEffect(graphicsDevice) { VertexColorEnabled = true };
		}

		/// <summary>A bezier curve from <paramref name="from"/> to <paramref name="to"/> that leaves and enters horizontally.</summary>
		public I2DLine GetBezierCurve(Vector2 from, Vector2 to, Color color, float thickness)
		{
			float bend = Math.Max(20f, Math.Abs(to.X - from.X) / 2f);
			Vector2 c1 = from + new Vector2(bend, 0), c2 = to - new Vector2(bend, 0);
			List<Vector2> points = new List<Vector2>();
			for (int i = 0; i <= SEGMENTS; i++)
			{
				float t = (float)i / SEGMENTS, u = 1 - t;
				points.Add(from * (u * u * u) + c1 * (3 * u * u * t) + c2 * (3 * u * t * t) + to * (t * t * t));
			}
			return new Line(this, points, color, thickness);
		}

		private class Line : I2DLine
		{
			private readonly LineFactory factory;
			private readonly VertexPositionColor[] vertices;

			public Line(LineFactory factory, List<Vector2> points, Color color, float thickness)
			{
				this.factory = factory;
				Points = points;
				Color = color;
				Thickness = thickness;
				List<VertexPositionColor> v = new List<VertexPositionColor>();
				for (int i = 0; i + 1 < points.Count; i++)
				{
					Vector2 d = points[i + 1] - points[i];
					if (d.Length() == 0)
						continue;
					Vector2 n = Vector2.Normalize(new Vector2(-d.Y, d.X)) * (thickness / 2f);
					Vector3 a = new Vector3(points[i] + n, 0), b = new Vector3(points[i] - n, 0);
					Vector3 c = new Vector3(points[i + 1] + n, 0), e = new Vector3(points[i + 1] - n, 0);
					v.Add(new VertexPositionColor(a, color)); v.Add(new VertexPositionColor(b, color)); v.Add(new VertexPositionColor(c, color));
					v.Add(new VertexPositionColor(c, color)); v.Add(new VertexPositionColor(b, color)); v.Add(new VertexPositionColor(e, color));
				}
				vertices = v.ToArray();
			}

			public Color Color { get; private set; }
			public float Thickness { get; private set; }
			public IReadOnlyList<Vector2> Points { get; private set; }

			public void Draw(Matrix transformMatrix)
			{
				if (vertices.Length == 0)
					return;
				GraphicsDevice device = factory.graphicsDevice;
				Viewport vp = device.Viewport;
				factory.effect.World = transformMatrix;
				factory.effect.View = Matrix.Identity;
				factory.effect.Projection = Matrix.CreateOrthographicOffCenter(0, vp.Width, vp.Height, 0, 0, 1);
				factory.effect.CurrentTechnique.Passes[0].Apply();
				device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length / 3);
			}
		}
	}
}
