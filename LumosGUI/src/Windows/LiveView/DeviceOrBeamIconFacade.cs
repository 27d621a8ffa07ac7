/*
 * Translates live-view fixture values (dimmer, color, pan and tilt, strobe, gobos, matrix or radix
 * patterns, iris, blades, color temperature) into properties of a wrapped stage icon. The icon is
 * either a T (a single device or beam icon) or a V (a matrix icon), and each member checks the
 * runtime type and writes only the properties that kind supports. Members that apply to the other
 * kind do nothing. Null inputs generally leave the icon unchanged, while the Clear methods reset
 * gobo state. Blade shapes are turned into four corner points in the icon's unit square and then
 * rotated about its centre.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LumosLIB.GUI.Windows.LiveView;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using Microsoft.Xna.Framework;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.XNAViews.StageView;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace Lumos.GUI.Windows.LiveView
{
	public abstract class DeviceOrBeamIconFacade<T, V> : IconFacade, IDeviceOrBeamIconFacade
		where T : DeviceOrBeamIcon
		where V : DeviceOrBeamMatrix
	{
		private static readonly ILumosLog log = LumosLogger.getInstance("Lumos.GUI.Windows.LiveView.DeviceOrBeamIconFacade");
		private static HashSet<string> _notFoundGoboIcons = new HashSet<string>();

		/// <summary>
		/// This holds the last blades passed to SetBlades so that a change of BladesIndex can
		/// redraw them. It stays null until the first non-null call.
		/// </summary>
		private Blades _blades;

		protected DeviceOrBeamIconFacade(AbstractDeviceOrBeamBase icon)
			: base(icon)
		{
		}

		/// <summary>
		/// The getter reads the dimmer from either icon kind and returns null for any other icon.
		/// The setter ignores null, so null never clears the dimmer.
		/// </summary>
		public float? Intensity
		{
			get
			{
				return MemberIcon is T
					? ((AbstractDeviceOrBeamBase) ((T) MemberIcon)).Dimmer
					: (MemberIcon is V ? ((AbstractDeviceOrBeamBase) ((V) MemberIcon)).Dimmer : (float?) null);
			}
			set
			{
				if (!value.HasValue)
					return;
				if (MemberIcon is T)
					((AbstractDeviceOrBeamBase) (T) MemberIcon).Dimmer = value.Value;
				if (MemberIcon is V)
					((AbstractDeviceOrBeamBase) (V) MemberIcon).Dimmer = value.Value;
			}
		}

		public Color? BeamColor
		{
			get
			{
				// A device or beam icon reports only its left color, because the setter always
				// writes the same value to both sides.
				return MemberIcon is T
					? ((DeviceOrBeamIcon) ((T) MemberIcon)).ColorLeft
					: (MemberIcon is V ? ((DeviceOrBeamMatrix) ((V) MemberIcon)).BeamColor : (Color?) null);
			}
			set
			{
				if (!value.HasValue)
					return;
				if (MemberIcon is T)
					((DeviceOrBeamIcon) (T) MemberIcon).ColorLeft =
						((DeviceOrBeamIcon) (T) MemberIcon).ColorRight = value.Value;
				if (MemberIcon is V)
				{
					// When the matrix is not in pattern mode, a plain color replaces any matrix or
					// radix image. In pattern mode those are kept and only the color changes.
					if (!((DeviceOrBeamMatrix) (V) MemberIcon).Pattern)
					{
						((DeviceOrBeamMatrix) (V) MemberIcon).Matrix = null;
						((DeviceOrBeamMatrix) (V) MemberIcon).DisplayBitmap = null;
					}
					((DeviceOrBeamMatrix) (V) MemberIcon).BeamColor = value.Value;
				}
			}
		}

		public float PanMax { get; set; }
		public float PanMin { get; set; }
		public float TiltMax { get; set; }
		public float TiltMin { get; set; }

		private float _pan;
		private float _tilt;

		/// <summary>
		/// Pan and Tilt are write-only and reuse the other axis's last value, so setting them one
		/// at a time still moves the icon on both axes. Matrix icons only store the values.
		/// </summary>
		public float Pan
		{
			set { SetPosition(value, _tilt); }
		}

		public float Tilt
		{
			set { SetPosition(_pan, value); }
		}

		/// <summary>
		/// Pan and tilt are mapped from their Min..Max range onto -0.5..0.5 of the icon; a flipped
		/// range (Max below Min) turns the direction round.
		/// </summary>
		public void SetPosition(float pan, float tilt)
		{
			_pan = pan;
			_tilt = tilt;
			if (MemberIcon is T)
				((DeviceOrBeamIcon) (T) MemberIcon).SetPosition(toIconRange(pan, PanMin, PanMax), toIconRange(tilt, TiltMin, TiltMax));
		}

		private static float toIconRange(float value, float min, float max)
		{
			// Equal bounds give 0 instead of dividing by zero. The result is not clamped. For
			// example, with min 0 and max 540, a value of 270 gives 0, 540 gives 0.5, and 810
			// gives 1.0.
			return max == min ? 0 : (value - min)/(max - min) - 0.5f;
		}

		public bool Shutter
		{
			get { return ((AbstractDeviceOrBeamBase) MemberIcon).Shutter; }
			set { ((AbstractDeviceOrBeamBase) MemberIcon).Shutter = value; }
		}

		public bool HasShutter
		{
			get { return ((AbstractDeviceOrBeamBase) MemberIcon).HasShutter; }
			set { ((AbstractDeviceOrBeamBase) MemberIcon).HasShutter = value; }
		}

		public bool HasDimmer
		{
			get { return ((AbstractDeviceOrBeamBase) MemberIcon).HasDimmer; }
			set { ((AbstractDeviceOrBeamBase) MemberIcon).HasDimmer = value; }
		}

		public bool HasBlades
		{
			get { return ((AbstractDeviceOrBeamBase) MemberIcon).HasBlades; }
			set { ((AbstractDeviceOrBeamBase) MemberIcon).HasBlades = value; }
		}

		/// <summary>
		/// This only affects matrix icons and is ignored for device or beam icons.
		/// </summary>
		public bool IsMonochrome
		{
			set
			{
				if (MemberIcon is V)
					((DeviceOrBeamMatrix) (V) MemberIcon).Monocrome = value;
			}
		}

		public bool MatrixRadixIsPattern
		{
			set
			{
				if (MemberIcon is V)
					((DeviceOrBeamMatrix) (V) MemberIcon).Pattern = value;
			}
		}

		public void SetStrobe(Strobe strobe)
		{
			// A null strobe leaves the previous speed, type and duration in place.
			if (strobe == null)
				return;
			((AbstractDeviceOrBeamBase) MemberIcon).Strobe = strobe.Speed;
			((AbstractDeviceOrBeamBase) MemberIcon).StrobeType = strobe.Type;
			// The duration is divided by 1000, so a value of 250 becomes 0.25.
			if (strobe.Duration.HasValue)
				((AbstractDeviceOrBeamBase) MemberIcon).StrobeDuration = (strobe.Duration.Value)/1000f;
			else
				((AbstractDeviceOrBeamBase) MemberIcon).StrobeDuration = 0.01f; //10ms, looks like a flash
		}

		public void SetGoboNames(LumosGobo gobo)
		{
			if (gobo == null)
				return;
			if (MemberIcon is T)
			{
				var deviceIcon = (T) MemberIcon;
				// The loop runs over the icon's gobo slots, not over the values in the gobo
				// property. Slots with no value or with an open gobo get no image name.
				for (int i = 0; i < deviceIcon.Gobos.Length; i++)
				{
					Gobo val = gobo.GetValueFor(i);
					if (val == null || (val).IsOpen)
						deviceIcon.Gobos[i].GoboName = null;
					else
						deviceIcon.Gobos[i].GoboName = (val).ImageFile;
				}
			}
		}

		public void ClearGoboNames()
		{
			if (MemberIcon is T)
			{
				var deviceIcon = (T) MemberIcon;
				deviceIcon.Gobos.ForEach(c => c.GoboName = null);
			}
		}

		public void SetGoboRotations(LumosDouble rot)
		{
			if (rot == null)
				return;
			if (MemberIcon is T)
			{
				var deviceIcon = (T) MemberIcon;
				for (int i = 0; i < deviceIcon.Gobos.Length; i++)
				{
					IconGobo gobo = deviceIcon.Gobos[i];
					// A slot with no rotation value is reset to 0 rather than keeping its old
					// speed.
					gobo.RotationSpeed = (float) (rot.GetValueFor(i) ?? 0);
				}
			}
		}

		public void ClearGoboRotation()
		{
			if (MemberIcon is T)
			{
				var deviceIcon = (T) MemberIcon;
				deviceIcon.Gobos.ForEach(c => c.RotationSpeed = 0);
			}
		}

		public void SetGoboIndexes(LumosDouble idx)
		{
			if (idx == null)
				return;
			if (MemberIcon is T)
			{
				var deviceIcon = (T) MemberIcon;
				for (int i = 0; i < deviceIcon.Gobos.Length; i++)
				{
					IconGobo gobo = deviceIcon.Gobos[i];
					gobo.RotationIndex = (float) (idx.GetValueFor(i) ?? 0);
				}
			}
		}

		public void ClearGoboIndex()
		{
			if (MemberIcon is T)
			{
				var deviceIcon = (T) MemberIcon;
				deviceIcon.Gobos.ForEach(c => c.RotationIndex = 0);
			}
		}

		/// <summary>
		/// A matrix and a radix bitmap are never shown together: each setter clears the other.
		/// Outside pattern mode the beam color is set to black as well.
		/// </summary>
		public void SetMatrix(org.symefen.lumos.Kernel.PropertyType.Matrix matrix)
		{
			if (matrix == null)
				return;
			if (!(MemberIcon is V))
				return;
			((DeviceOrBeamMatrix) (V) MemberIcon).DisplayBitmap = null;
			if (!((DeviceOrBeamMatrix) (V) MemberIcon).Pattern)
				((DeviceOrBeamMatrix) (V) MemberIcon).BeamColor = Color.Black;
			((DeviceOrBeamMatrix) (V) MemberIcon).Matrix = matrix.ColorArray;
		}

		/// <summary>
		/// The bitmap is built at the facade's current Size. A later change of Size does not
		/// rebuild it.
		/// </summary>
		public void SetRadix(Radix radix)
		{
			if (radix == null)
				return;
			if (!(MemberIcon is V))
				return;
			((DeviceOrBeamMatrix) (V) MemberIcon).Matrix = null;
			if (!((DeviceOrBeamMatrix) (V) MemberIcon).Pattern)
				((DeviceOrBeamMatrix) (V) MemberIcon).BeamColor = Color.Black;
			((DeviceOrBeamMatrix) (V) MemberIcon).DisplayBitmap = MatrixTools.CreateBitmapFromRadix(radix, Color.Black,
				Size.Height, Size.Width, 0, true);
		}

		/// <summary>
		/// Only device or beam icons have an iris. Matrix icons read null and ignore writes.
		/// </summary>
		public float? Iris
		{
			get { return MemberIcon is T ? ((DeviceOrBeamIcon) ((T) MemberIcon)).Iris : (float?) null; }
			set
			{
				if (!value.HasValue)
					return;
				if (MemberIcon is T)
					((DeviceOrBeamIcon) (T) MemberIcon).Iris = value.Value;
			}
		}

		private float _bladesIndexBuffer;

		/// <summary>
		/// The blades are turned by this many degrees; setting it redraws the last blades.
		/// </summary>
		public float BladesIndex
		{
			get { return _bladesIndexBuffer; }
			set
			{
				_bladesIndexBuffer = value;
				// If no blades have been set yet, SetBlades returns at once. The angle is then
				// buffered and used by the next SetBlades call.
				SetBlades(_blades);
			}
		}

		public void SetBlades(Blades blades)
		{
			if (blades == null)
				return;
			_blades = blades;
			if (MemberIcon is T)
				((DeviceOrBeamIcon) (T) MemberIcon).Blades = getVectorsFromBladesByAngleSide(blades, _bladesIndexBuffer);
		}

		#region Blades Drawing

		/// <summary>
		/// Blades 0 to 3 lie on the top, right, bottom and left edges of a 0..1 square. Each corner
		/// is where two neighbouring blade lines meet. For example, with every Trust and Angle at
		/// 0, the corners are (0,0), (1,0), (1,1) and (0,1), which is the full square.
		/// </summary>
		private static Vector2[] getVectorsFromBladesByAngleSide(Blades blades, float bladesIndex)
		{
			Blades bladesBuffer = blades;

			// Each anchor moves inward from its edge by half the blade's Trust. For example, a
			// Trust of 0.4 on the top blade puts its anchor at (0.5, 0.2).
			var pt1 = new Vector2(0.5f, bladesBuffer[0].Trust/2);
			var pt2 = new Vector2(1 - bladesBuffer[1].Trust/2, 0.5f);
			var pt3 = new Vector2(0.5f, 1 - bladesBuffer[2].Trust/2);
			var pt4 = new Vector2(bladesBuffer[3].Trust/2, 0.5f);

			// The blade angle is converted from degrees to radians and offset by 0, 90, 180 or 270
			// degrees, so an angle of 0 keeps each blade line parallel to its own edge.
			var dir1 = new Vector2((float) Math.Cos(bladesBuffer[0].Angle/360*2*Math.PI),
				(float) Math.Sin(bladesBuffer[0].Angle/360*2*Math.PI));
			var dir2 = new Vector2((float) Math.Cos(bladesBuffer[1].Angle/360*2*Math.PI + Math.PI/2),
				(float) Math.Sin(bladesBuffer[1].Angle/360*2*Math.PI + Math.PI/2));
			var dir3 = new Vector2((float) Math.Cos(bladesBuffer[2].Angle/360*2*Math.PI + Math.PI),
				(float) Math.Sin(bladesBuffer[2].Angle/360*2*Math.PI + Math.PI));
			var dir4 = new Vector2((float) Math.Cos(bladesBuffer[3].Angle/360*2*Math.PI + 3*Math.PI/2),
				(float) Math.Sin(bladesBuffer[3].Angle/360*2*Math.PI + 3*Math.PI/2));

			var center = new Vector3(0.5f, 0.5f, 0);
			var result = new Vector2[4];

			Vector2[] vectors =
			{
				getIntersection(pt4, pt1, dir4, dir1),
				getIntersection(pt1, pt2, dir1, dir2),
				getIntersection(pt2, pt3, dir2, dir3),
				getIntersection(pt3, pt4, dir3, dir4)
			};

			// The icon's row-vector matrices compose a shift by -centre, a rotation and a shift
			// back by +centre. The result turns each corner about (0.5, 0.5) by bladesIndex
			// degrees.
			Matrix transform = Matrix.Identity;
			transform.Translation -= center;
			transform *= Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(bladesIndex));
			transform.Translation += center;

			Vector2.Transform(vectors, ref transform, result);

			return result;
		}

		// The point of intersection of line 1 (through p1 along r1) and line 2 (through p2 along r2)
		private static Vector2 getIntersection(Vector2 vp1, Vector2 vp2, Vector2 vr1, Vector2 vr2)
		{
			float p1X = vp1.X;
			float p1Y = vp1.Y;
			float p2X = vp2.X;
			float p2Y = vp2.Y;
			float r1X = vr1.X;
			float r1Y = vr1.Y;
			float r2X = vr2.X;
			float r2Y = vr2.Y;

			// This solves p1 + q·r1 = p2 + s·r2 for q using 2D cross products. Parallel directions
			// make the denominator zero, so the float division yields an infinite or NaN point.
			float q = (r2X*(p2Y - p1Y) - (p2X - p1X)*r2Y)/(r2X*r1Y - r1X*r2Y);
			return new Vector2(p1X + q*r1X, p1Y + q*r1Y);
		}

		#endregion

		public float? ColorTemp
		{
			get { return ((AbstractDeviceOrBeamBase) MemberIcon).ColorTemp; }
			set
			{
				// Null and values below 1000 are stored as 0. For example, 800 becomes 0, while
				// 3200 is kept as 3200.
				if (value == null || value < 1000)
				{
					((AbstractDeviceOrBeamBase) MemberIcon).ColorTemp = 0;
				}
				else
				{
					((AbstractDeviceOrBeamBase) MemberIcon).ColorTemp = value.Value;
				}
			}
		}
	}
}
