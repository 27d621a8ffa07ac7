/*
 * Supplies a fake monochrome matrix device whose texture is rebuilt on every OnGetTexture call.
 * SystemColorArray builds a 32 by 32 colour pattern from id and TIME. GetTextureFromColorArray
 * copies that pattern into a Texture2D, which is reused while its size still matches. The dimmer
 * pulses with TIME, offset by id.
 */
namespace org.symefen.lumos.XNAViews.StageView {
	using System;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using Microsoft.Xna.Framework.Graphics;
	using org.symefen.lumos.XNAViews;

	class TestDeviceMatrix : DeviceOrBeamMatrix, IMasterBeam {
		internal int id {
			get { return Convert.ToInt32(Number); }
			set { Number = value.ToString(); }
		}

		public override bool Shutter { get { return true; } }
		public override bool HasShutter { get { return true; } }
		public override float Strobe { get { return 0.0f; } }
		/// <summary>
		/// The dimmer ranges from 0 to 2. For example, id 31 gives a phase offset of 31%30*12 = 12.
		/// </summary>
		public override float Dimmer { get { return 1.0f + (float)Math.Sin(TIME * 4 % 360 + (id % 30 * (360 / 30))); } }
		public override bool Monocrome { get { return true; } }

		readonly Random RANDOM = new Random();

		internal Texture2D texture {get;set;}
		public Texture2D GetTextureFromColorArray(System.Drawing.Color[,] color, GraphicsDevice graphicsdevice)
		{
			try
			{
				if (texture == null)
				{
					texture = new Texture2D(graphicsdevice, color.GetLength(0), color.GetLength(1));
				}
				else if (texture.Height != color.GetLength(1) || !(texture.Width == color.GetLength(0)))
				{
					texture.Dispose();
					texture = null;
					texture = new Texture2D(graphicsdevice, color.GetLength(0), color.GetLength(1));
				}

				Microsoft.Xna.Framework.Color[] the_colors = new Microsoft.Xna.Framework.Color[color.GetLength(0) * color.GetLength(1)];
				for (int x = 0; x < color.GetLength(0); x++)
				{
					for (int y = 0; y < color.GetLength(1); y++)
					{
						// Pixels are stored row by row at y*width+x. With width 32, pixel (3,2)
						// lands at index 67. Alpha is set to 0 here.
						the_colors[y * color.GetLength(0) + x] = new Microsoft.Xna.Framework.Color(color[x, y].R, color[x, y].G, color[x, y].B, 0);
					}
				}
				texture.SetData(the_colors);
			}
			catch { }
			return texture;
		}


		private System.Drawing.Color[,] SystemColorArray()
		{
			int _Width = 32;
			int _Height = 32;
			System.Drawing.Color[,] color = new System.Drawing.Color[_Width, _Height];
			int phase = id;
			float time = (TIME * 10f);
			for (int x = 0; x < _Width; x++)
			{
				for (int y = 0; y < _Height; y++)
				{
					// Phase rises by 4 per pixel, so neighbouring pixels sample different points
					// of the sine wave.
					phase += 4;
					// The value (sin+1)*int.MaxValue/3 stays below int.MaxValue and is read as a
					// packed ARGB value. Its alpha is then replaced with 255.
					color[x, y] = Color.FromArgb(255, Color.FromArgb(
						(int)((Math.Sin(phase + time % 360) + 1) * int.MaxValue / 3) % int.MaxValue)
					);
				}
			}
			return color;
		}

		protected override Texture2D OnGetTexture(GraphicsDevice graphicsdevice) {
			texture = GetTextureFromColorArray(SystemColorArray(), graphicsdevice);
			return texture;
		}


		public TestDeviceMatrix() : base(Guid.NewGuid().ToString(), System.Drawing.Point.Empty, string.Empty) { }


		public bool SlavesVisible { get { return false; } }
		/// <summary>
		/// Callers must handle a null collection here.
		/// </summary>
		public Collection<ISlaveBeam> SlaveBeams { get { return null; } }
	}
}
