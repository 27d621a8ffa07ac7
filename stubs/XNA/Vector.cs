// Stand-in for XNA (Microsoft.Xna.Framework): vector types with real arithmetic.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public Vector2(float value) { X = value; Y = value; }
		public Vector2(float x, float y) { X = x; Y = y; }

		public static Vector2 Zero => new Vector2(0f);
		public static Vector2 One => new Vector2(1f);

		public float Length() => (float)Math.Sqrt(X * X + Y * Y);
		public static float Distance(Vector2 a, Vector2 b) => (a - b).Length();
		/// <summary>
		/// A zero-length vector is left unchanged here; XNA divides by the zero length and gives
		/// NaN components.
		/// </summary>
		public void Normalize() { float l = Length(); if (l > 0) { X /= l; Y /= l; } }
		public static Vector2 Normalize(Vector2 v) { v.Normalize(); return v; }

		public static Vector2 Transform(Vector2 p, Matrix m)
		{
			return new Vector2(p.X * m.M11 + p.Y * m.M21 + m.M41, p.X * m.M12 + p.Y * m.M22 + m.M42);
		}

		public static void Transform(Vector2[] source, ref Matrix m, Vector2[] destination)
		{
			for (int i = 0; i < source.Length; i++)
				destination[i] = Transform(source[i], m);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
		public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
		public static Vector2 operator *(float s, Vector2 a) => new Vector2(a.X * s, a.Y * s);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
		public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
		public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public bool Equals(Vector2 other) => this == other;
		public override bool Equals(object obj) => obj is Vector2 v && this == v;
		public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();
		public override string ToString() => "{X:" + X + " Y:" + Y + "}";
	}

	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float value) { X = Y = Z = value; }
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
		public Vector3(Vector2 v, float z) { X = v.X; Y = v.Y; Z = z; }

		public static Vector3 Zero => new Vector3(0f);
		public static Vector3 One => new Vector3(1f);

		public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		public static Vector3 Transform(Vector3 p, Matrix m)
		{
			return new Vector3(p.X * m.M11 + p.Y * m.M21 + p.Z * m.M31 + m.M41,
				p.X * m.M12 + p.Y * m.M22 + p.Z * m.M32 + m.M42,
				p.X * m.M13 + p.Y * m.M23 + p.Z * m.M33 + m.M43);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
		public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
		public static Vector3 operator *(float s, Vector3 a) => a * s;
		public static Vector3 operator /(Vector3 a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);
		public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public bool Equals(Vector3 other) => this == other;
		public override bool Equals(object obj) => obj is Vector3 v && this == v;
		public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
		public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + "}";
	}

	[Serializable]
	public struct Vector4 : IEquatable<Vector4>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
		public Vector4(Vector3 v, float w) { X = v.X; Y = v.Y; Z = v.Z; W = w; }


		public static Vector4 Transform(Vector4 p, Matrix m)
		{
			return new Vector4(p.X * m.M11 + p.Y * m.M21 + p.Z * m.M31 + p.W * m.M41,
				p.X * m.M12 + p.Y * m.M22 + p.Z * m.M32 + p.W * m.M42,
				p.X * m.M13 + p.Y * m.M23 + p.Z * m.M33 + p.W * m.M43,
				p.X * m.M14 + p.Y * m.M24 + p.Z * m.M34 + p.W * m.M44);
		}

		public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		public static Vector4 operator *(Vector4 a, Vector4 b) => new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
		public static Vector4 operator *(Vector4 a, float s) => new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s);
		public static Vector4 operator *(float s, Vector4 a) => a * s;
		public static Vector4 operator /(Vector4 a, float s) => new Vector4(a.X / s, a.Y / s, a.Z / s, a.W / s);
		public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
		public bool Equals(Vector4 other) => this == other;
		public override bool Equals(object obj) => obj is Vector4 v && this == v;
		public override int GetHashCode() => ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode()) * 397 ^ W.GetHashCode();
		public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}";
	}

	public static class MathHelper
	{
		public const float Pi = (float)Math.PI;

		public static float ToRadians(float degrees) => (float)(degrees * Math.PI / 180.0);
		public static float ToDegrees(float radians) => (float)(radians * 180.0 / Math.PI);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		/// <summary>
		/// When min exceeds max this returns max for v at or above min, while XNA clamps to max
		/// first and then to min, giving min.
		/// </summary>
		public static float Clamp(float v, float min, float max) => v < min ? min : (v > max ? max : v);
	}
}
