/*
 * Supplies a fake device icon for the stage view whose values come from its numeric id and TIME
 * rather than from device data. The id is kept in the inherited Number string and parsed back on
 * every read. Shutter and strobe are off, iris is full, and it has no visible slaves.
 */
namespace org.symefen.lumos.XNAViews.StageView {
	using System;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using Microsoft.Xna.Framework;
	using org.symefen.lumos.XNAViews;
	using Color = Microsoft.Xna.Framework.Color;

	class TestDeviceIcon : DeviceOrBeamIcon, IMasterBeam {
		/// <summary>
		/// Reading fails unless Number holds an integer string.
		/// </summary>
		internal int id {
			get { return Convert.ToInt32(Number); }
			set { Number = value.ToString(); }
		}

		public override PointF Location { get { return base.Location; } set { base.Location = value; } }

		readonly Random RANDOM = new Random();

		public TestDeviceIcon() : base(Guid.NewGuid().ToString(), System.Drawing.Point.Empty, string.Empty) { }

		public override bool HasShutter { get { return false; } }
		public override bool Shutter { get { return false; } }
		public override float Strobe { get { return 0.0f; } }

		public override float Dimmer {
			get {
				// Each read of the dimmer also sets ColorTemp to 6600 as a side effect, then
				// reports full brightness.
				ColorTemp = 6600;
				return 1.0f;
			}
		}
		public override float Iris { get { return 1.0f; } }

		/// <summary>
		/// Blades are shown only when id is a multiple of 12, for example 0, 12 or 24. Assignments
		/// are ignored.
		/// </summary>
		public override bool HasBlades { get { return id % 12 == 0; } set { } }

		/// <summary>
		/// Each of the four corners takes (sin(angle)+1)/4, so every coordinate stays between 0 and
		/// 0.5. The phase shifts by id%30 times 12, since 360/30 is integer 12. For example, id 5
		/// gives an offset of 60, so the first x is (sin(TIME%360+105)+1)/4.
		/// </summary>
		public override Vector2[] Blades {
			get {
				return new Vector2[] {
					new Vector2((float)(Math.Sin((TIME % 360 + (45 + id % 30 * (360 / 30)))) + 1.0f) / 4.0f,(float)(Math.Sin((TIME % 360 + (90 + id % 30 * (360 / 30)))) + 1.0f) / 4),
					new Vector2((float)(Math.Sin((TIME % 360 + (135 + id % 30 * (360 / 30)))) + 1.0f) / 4.0f,(float)(Math.Sin((TIME % 360 + (180 + id % 30 * (360 / 30)))) + 1.0f) / 4),
					new Vector2((float)(Math.Sin((TIME % 360 + (225 + id % 30 * (360 / 30)))) + 1.0f) / 4.0f,(float)(Math.Sin((TIME % 360 + (270 + id % 30 * (360 / 30)))) + 1.0f) / 4),
					new Vector2((float)(Math.Sin((TIME % 360 + (315 + id % 30 * (360 / 30)))) + 1.0f) / 4.0f,(float)(Math.Sin((TIME % 360 + (360 + id % 30 * (360 / 30)))) + 1.0f) / 4)
				};
			}
		}

		protected override Vector2 Position { get { return Vector2.Zero; } }
		/// <summary>
		/// Id 0 is white on both sides and id 1 is SpringGreen beside Peru. Other even ids are
		/// yellow/red and other odd ids are green/cyan.
		/// </summary>
		protected override Color XnaColorLeft {
			get {
				if (id == 0) {
					return Color.White;
				} else if (id == 1) {
					return Color.SpringGreen;
				} else return id % 2 == 0 ? Color.Yellow : Color.Green;
			}
		}
		protected override Color XnaColorRight {
			get {
				if (id == 0) {
					return Color.White;
				} else if (id == 1) {
					return Color.Peru;
				} else return id % 2 == 0 ? Color.Red : Color.Cyan;
			}
		}

		/// <summary>
		/// The split position swings between -0.5 and 1.5 as TIME advances.
		/// </summary>
		public override float SplitColorPosition { get { return (float)Math.Sin(0.7 * TIME) + 0.5f; } }


		public bool SlavesVisible { get { return false; } }
		/// <summary>
		/// Callers must handle a null collection here.
		/// </summary>
		public Collection<ISlaveBeam> SlaveBeams { get { return null; } }
	}
}
