// Stand-in for XNA (Microsoft.Xna.Framework): Point and Rectangle with real arithmetic.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Point : IEquatable<Point>
	{
		public int X;
		public int Y;

		public Point(int x, int y) { X = x; Y = y; }

		public static Point Zero => new Point();


		public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y);
		public static Point operator -(Point a, Point b) => new Point(a.X - b.X, a.Y - b.Y);
		public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Point a, Point b) => !(a == b);
		public bool Equals(Point other) => this == other;
		public override bool Equals(object obj) => obj is Point p && this == p;
		public override int GetHashCode() => X * 397 ^ Y;
		public override string ToString() => "{X:" + X + " Y:" + Y + "}";
	}

	/// <summary>
	/// Unlike XNA's Rectangle, this stub has no Inflate and no Contains(Rectangle). It also adds
	/// Contains overloads for float and Vector2, which XNA's Rectangle does not have; they keep the
	/// same half-open bounds, so for X 0 and Width 10, x 9.5 is inside and x 10 is not.
	/// </summary>
	[Serializable]
	public struct Rectangle : IEquatable<Rectangle>
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

		public static Rectangle Empty => new Rectangle();

		public int Left => X;
		public int Right => X + Width;
		public int Top => Y;
		public int Bottom => Y + Height;
		public bool IsEmpty => Width == 0 && Height == 0 && X == 0 && Y == 0;
		public Point Center => new Point(X + Width / 2, Y + Height / 2);

		public Point Location
		{
			get { return new Point(X, Y); }
			set { X = value.X; Y = value.Y; }
		}

		public bool Contains(int x, int y) => X <= x && x < X + Width && Y <= y && y < Y + Height;
		public bool Contains(float x, float y) => X <= x && x < X + Width && Y <= y && y < Y + Height;
		public bool Contains(Point p) => Contains(p.X, p.Y);
		public bool Contains(Vector2 p) => Contains(p.X, p.Y);

		public bool Intersects(Rectangle r) => r.Left < Right && Left < r.Right && r.Top < Bottom && Top < r.Bottom;

		public static Rectangle Intersect(Rectangle a, Rectangle b)
		{
			if (!a.Intersects(b))
				return Empty;
			int left = Math.Max(a.X, b.X), top = Math.Max(a.Y, b.Y);
			return new Rectangle(left, top, Math.Min(a.Right, b.Right) - left, Math.Min(a.Bottom, b.Bottom) - top);
		}

		public static Rectangle Union(Rectangle a, Rectangle b)
		{
			int left = Math.Min(a.X, b.X), top = Math.Min(a.Y, b.Y);
			return new Rectangle(left, top, Math.Max(a.Right, b.Right) - left, Math.Max(a.Bottom, b.Bottom) - top);
		}

		public void Offset(int x, int y) { X += x; Y += y; }
		public void Offset(Point p) { X += p.X; Y += p.Y; }

		public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
		public bool Equals(Rectangle other) => this == other;
		public override bool Equals(object obj) => obj is Rectangle r && this == r;
		public override int GetHashCode() => ((X * 397 ^ Y) * 397 ^ Width) * 397 ^ Height;
		public override string ToString() => "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}";
	}
}
