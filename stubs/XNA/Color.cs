// Stand-in for XNA (Microsoft.Xna.Framework): Color (RGBA bytes) with real arithmetic.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
		public Color(Vector3 v) : this(v.X, v.Y, v.Z) { }
		public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }
		public Color(Color c, float alpha) : this(c.R, c.G, c.B, ToByte(alpha)) { }

		private static byte Clamp(int v) => (byte)(v < 0 ? 0 : (v > 255 ? 255 : v));
		private static int ToByte(float v) => (int)Math.Round((v < 0 ? 0 : (v > 1 ? 1 : v)) * 255f);

		public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
		public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

		public static Color FromNonPremultiplied(Vector4 v) => new Color(v.X * v.W, v.Y * v.W, v.Z * v.W, v.W);

		public static Color Lerp(Color a, Color b, float amount)
		{
			return new Color((int)(a.R + (b.R - a.R) * amount), (int)(a.G + (b.G - a.G) * amount),
				(int)(a.B + (b.B - a.B) * amount), (int)(a.A + (b.A - a.A) * amount));
		}

		public static Color operator *(Color c, float s) => new Color((int)(c.R * s), (int)(c.G * s), (int)(c.B * s), (int)(c.A * s));
		public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		public static bool operator !=(Color a, Color b) => !(a == b);
		public bool Equals(Color other) => this == other;
		public override bool Equals(object obj) => obj is Color c && this == c;
		/// <summary>
		/// The hash puts R in the top byte, while XNA hashes its PackedValue, where R is the lowest
		/// byte; equal colours still give equal hashes.
		/// </summary>
		public override int GetHashCode() => R << 24 | G << 16 | B << 8 | A;
		public override string ToString() => "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";

		private static Color Known(System.Drawing.Color c) => new Color(c.R, c.G, c.B, c.A);

		public static Color Transparent => new Color(0, 0, 0, 0);
		public static Color Black => Known(System.Drawing.Color.Black);
		public static Color White => Known(System.Drawing.Color.White);
		public static Color Gray => Known(System.Drawing.Color.Gray);
		public static Color Red => Known(System.Drawing.Color.Red);
		public static Color DarkRed => Known(System.Drawing.Color.DarkRed);
		public static Color Green => Known(System.Drawing.Color.Green);
		public static Color Blue => Known(System.Drawing.Color.Blue);
		public static Color DarkBlue => Known(System.Drawing.Color.DarkBlue);
		public static Color Yellow => Known(System.Drawing.Color.Yellow);
		public static Color Orange => Known(System.Drawing.Color.Orange);
		public static Color Magenta => Known(System.Drawing.Color.Magenta);
		public static Color Cyan => Known(System.Drawing.Color.Cyan);
		public static Color MediumVioletRed => Known(System.Drawing.Color.MediumVioletRed);
		public static Color LightGreen => Known(System.Drawing.Color.LightGreen);
		public static Color OrangeRed => Known(System.Drawing.Color.OrangeRed);
		public static Color SpringGreen => Known(System.Drawing.Color.SpringGreen);
		public static Color Peru => Known(System.Drawing.Color.Peru);
	}
}
