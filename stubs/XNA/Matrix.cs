// Stand-in for XNA (Microsoft.Xna.Framework): Matrix and Quaternion with real arithmetic (row vectors, v' = v * M).
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Matrix : IEquatable<Matrix>
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		public static Matrix Identity => new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

		public Vector3 Translation
		{
			get { return new Vector3(M41, M42, M43); }
			set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
		}

		public static Matrix CreateTranslation(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M41 = x; m.M42 = y; m.M43 = z;
			return m;
		}

		public static Matrix CreateTranslation(Vector3 v) => CreateTranslation(v.X, v.Y, v.Z);

		public static Matrix CreateScale(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M11 = x; m.M22 = y; m.M33 = z;
			return m;
		}

		public static Matrix CreateScale(Vector3 v) => CreateScale(v.X, v.Y, v.Z);

		public static Matrix CreateRotationZ(float radians)
		{
			Matrix m = Identity;
			float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
			m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c;
			return m;
		}

		public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
		{
			float x = axis.X, y = axis.Y, z = axis.Z;
			float s = (float)Math.Sin(angle), c = (float)Math.Cos(angle);
			float xx = x * x, yy = y * y, zz = z * z, xy = x * y, xz = x * z, yz = y * z;
			Matrix m = Identity;
			m.M11 = xx + c * (1f - xx); m.M12 = xy - c * xy + s * z; m.M13 = xz - c * xz - s * y;
			m.M21 = xy - c * xy - s * z; m.M22 = yy + c * (1f - yy); m.M23 = yz - c * yz + s * x;
			m.M31 = xz - c * xz + s * y; m.M32 = yz - c * yz - s * x; m.M33 = zz + c * (1f - zz);
			return m;
		}

		public static Matrix CreateFromQuaternion(Quaternion q)
		{
			float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
			float xy = q.X * q.Y, zw = q.Z * q.W, zx = q.Z * q.X, yw = q.Y * q.W, yz = q.Y * q.Z, xw = q.X * q.W;
			Matrix m = Identity;
			m.M11 = 1f - 2f * (yy + zz); m.M12 = 2f * (xy + zw); m.M13 = 2f * (zx - yw);
			m.M21 = 2f * (xy - zw); m.M22 = 1f - 2f * (zz + xx); m.M23 = 2f * (yz + xw);
			m.M31 = 2f * (zx + yw); m.M32 = 2f * (yz - xw); m.M33 = 1f - 2f * (yy + xx);
			return m;
		}

		public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			Matrix m = Identity;
			m.M11 = 2f / (right - left);
			m.M22 = 2f / (top - bottom);
			m.M33 = 1f / (zNear - zFar);
			m.M41 = (left + right) / (left - right);
			m.M42 = (top + bottom) / (bottom - top);
			m.M43 = zNear / (zNear - zFar);
			return m;
		}

		public static Matrix CreateOrthographic(float width, float height, float zNear, float zFar)
			=> CreateOrthographicOffCenter(-width / 2, width / 2, -height / 2, height / 2, zNear, zFar);

		public static Matrix operator *(Matrix a, Matrix b)
		{
			float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float sum = 0;
					for (int k = 0; k < 4; k++)
						sum += x[i * 4 + k] * y[k * 4 + j];
					r[i * 4 + j] = sum;
				}
			return FromArray(r);
		}


		public static Matrix Invert(Matrix matrix)
		{
			float[] m = matrix.ToArray();
			float[] inv = new float[16];
			inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
			inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
			inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
			inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
			inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
			inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
			inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
			inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
			inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
			inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
			inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
			inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
			inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
			inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
			inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
			inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];
			float det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
			// A singular matrix gives the all-zero matrix here, whereas XNA divides by the zero
			// determinant and returns infinite or NaN entries; for example Invert(CreateScale(0,
			// 1, 1)) has det 0, so f is 0 and every entry ends up 0.
			float f = det == 0 ? 0 : 1f / det;
			for (int i = 0; i < 16; i++)
				inv[i] *= f;
			return FromArray(inv);
		}

		public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
		{
			translation = new Vector3(M41, M42, M43);
			float xs = Math.Sign(M11 * M12 * M13 * M14) < 0 ? -1f : 1f;
			float ys = Math.Sign(M21 * M22 * M23 * M24) < 0 ? -1f : 1f;
			float zs = Math.Sign(M31 * M32 * M33 * M34) < 0 ? -1f : 1f;
			scale = new Vector3(xs * (float)Math.Sqrt(M11 * M11 + M12 * M12 + M13 * M13),
				ys * (float)Math.Sqrt(M21 * M21 + M22 * M22 + M23 * M23),
				zs * (float)Math.Sqrt(M31 * M31 + M32 * M32 + M33 * M33));
			if (scale.X == 0f || scale.Y == 0f || scale.Z == 0f)
			{
				rotation = Quaternion.Identity;
				return false;
			}
			Matrix r = new Matrix(M11 / scale.X, M12 / scale.X, M13 / scale.X, 0, M21 / scale.Y, M22 / scale.Y, M23 / scale.Y, 0,
				M31 / scale.Z, M32 / scale.Z, M33 / scale.Z, 0, 0, 0, 0, 1);
			rotation = Quaternion.CreateFromRotationMatrix(r);
			return true;
		}

		public static bool operator ==(Matrix a, Matrix b)
		{
			float[] x = a.ToArray(), y = b.ToArray();
			for (int i = 0; i < 16; i++)
				if (x[i] != y[i])
					return false;
			return true;
		}

		public static bool operator !=(Matrix a, Matrix b) => !(a == b);
		public bool Equals(Matrix other) => this == other;
		public override bool Equals(object obj) => obj is Matrix m && this == m;

		public override int GetHashCode()
		{
			int h = 17;
			foreach (float f in ToArray())
				h = h * 31 + f.GetHashCode();
			return h;
		}

		private float[] ToArray() => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };

		private static Matrix FromArray(float[] r) => new Matrix(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
	}

	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

		public static Quaternion Identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion CreateFromRotationMatrix(Matrix m)
		{
			float trace = m.M11 + m.M22 + m.M33;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Quaternion((m.M23 - m.M32) / s, (m.M31 - m.M13) / s, (m.M12 - m.M21) / s, 0.25f * s);
			}
			if (m.M11 >= m.M22 && m.M11 >= m.M33)
			{
				float s = (float)Math.Sqrt(1f + m.M11 - m.M22 - m.M33) * 2f;
				return new Quaternion(0.25f * s, (m.M12 + m.M21) / s, (m.M13 + m.M31) / s, (m.M23 - m.M32) / s);
			}
			if (m.M22 > m.M33)
			{
				float s = (float)Math.Sqrt(1f + m.M22 - m.M11 - m.M33) * 2f;
				return new Quaternion((m.M21 + m.M12) / s, 0.25f * s, (m.M32 + m.M23) / s, (m.M31 - m.M13) / s);
			}
			float t = (float)Math.Sqrt(1f + m.M33 - m.M11 - m.M22) * 2f;
			return new Quaternion((m.M31 + m.M13) / t, (m.M32 + m.M23) / t, 0.25f * t, (m.M12 - m.M21) / t);
		}

		public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
		public bool Equals(Quaternion other) => this == other;
		public override bool Equals(object obj) => obj is Quaternion q && this == q;
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ W.GetHashCode();
	}
}
