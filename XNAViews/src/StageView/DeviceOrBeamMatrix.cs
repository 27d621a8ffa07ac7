/*
 * Draws a device or beam as a small pixel grid. A colour array or a bitmap is copied into an XNA
 * texture, which goes to the matrix shader with dimmer, strobe, monochrome, pattern and beam
 * colour values. Setting Matrix or DisplayBitmap only marks the texture stale. OnGetTexture
 * rebuilds it lazily when shader parameters are next requested, or when the graphics device
 * changes. The class holds one texture at a time and disposes the old one once a replacement
 * exists.
 */
using System;
using System.Drawing;
using LumosLIB.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAColor = Microsoft.Xna.Framework.Color;
using WFColor = System.Drawing.Color;
using WFPoint = System.Drawing.Point;
using WFRectangle = System.Drawing.Rectangle;
using WFSize = System.Drawing.Size;



namespace org.symefen.lumos.XNAViews.StageView
{
	/// <summary>
	/// Description of DeviceOrBeamMatrix.
	/// </summary>
	public class DeviceOrBeamMatrix : AbstractDeviceOrBeamBase
	{
		protected DeviceOrBeamMatrix( string ID, WFPoint Location, string Name) : base(ID)
		{
			this.Location = Location;
			this.Name = Name;
			BeamColor = WFColor.Black;
			Monocrome = false;
		}
		
		private Texture2D texture;
		private WFColor _beamColor;
		
		public virtual bool Monocrome { get; set;}
		
		public virtual bool Pattern { get; set;}
		
		/// <summary>
		/// Keeps the WinForms colour and an XNA copy in step, since the shader reads XnaBeamColor.
		/// </summary>
		public virtual WFColor BeamColor
		{
			set {
				_beamColor = value;
				XnaBeamColor = new XNAColor(value.R, value.G, value.B, value.A);
				Invalidate(false);
			}
			get {
				return _beamColor;
			}
		}
		
		protected XNAColor XnaBeamColor { get; set;}

		private WFColor[,] _matrix;
		
		public System.Drawing.Color[,] Matrix {
			get {
				return _matrix;
			}
			set
			{
				// Only a different reference on a live device marks the texture stale. Before a
				// device exists no flag is needed, because OnGetTexture rebuilds whenever the
				// device differs from the cached one.
				bool change = (Matrix != value) && (GraphicsDevice != null) && (!GraphicsDevice.IsDisposed);
				_matrix = value;
				if (change)
				{
					this.reRenderTexture = true;
					this.Invalidate(false);
				}
			}
		}
		
		
		private Bitmap _displayBitmap;
		
		public Bitmap DisplayBitmap {
			get {
				return _displayBitmap;
			}
			set
			{
				bool change = (this.DisplayBitmap != value) && (GraphicsDevice != null) && (!GraphicsDevice.IsDisposed);
				_displayBitmap = value;
				if (change)
				{
					this.reRenderTexture = true;
					this.Invalidate(false);
				}
			}
		}
		
		
		
		
		private GraphicsDevice _device = null;
		private bool reRenderTexture = false;
		
		public override Effect OnGetIconEffect(Effect effect)
		{
			// Reads effect.Name first, so effect must not be null. Matrix is only updated when the
			// icon is lit (non-zero dimmer, strobe on) and both devices are alive; otherwise it
			// keeps the texture it last held.
			if(effect.Name == ShaderConstNames.DEVICE_ICON_MATRIX_NAME)
			{
				bool off = getStrobe() == false;
				effect.Parameters["Off"].SetValue(off);
				
				effect.Parameters["Dimmer"].SetValue(Dimmer);
				if(!(Dimmer == 0 || off) && effect != null && effect.GraphicsDevice?.IsDisposed == false && this?.GraphicsDevice?.IsDisposed == false)
				{
					Texture2D tex = OnGetTexture(GraphicsDevice);
					if(tex != null)
					{
						if(!tex.IsDisposed)
							effect.Parameters["Matrix"].SetValue(tex);
					}
					else
						effect.Parameters["Matrix"].SetValue(TextureManager.getInstance().GetEmpty(GraphicsDevice));
				}
				effect.Parameters["monochrom"].SetValue(Monocrome);
				effect.Parameters["pattern"].SetValue(Pattern);
				effect.Parameters["IconDeviceBeamColor"].SetValue(XnaBeamColor.ToVector4());
				return effect;
			}
			return base.OnGetIconEffect(effect);
		}
		
		
		/// <summary>
		/// Matrix takes priority over DisplayBitmap. A null or disposed device, or no source at
		/// all, disposes the current texture. A new texture is fully built before the old one is
		/// disposed, so an exception leaves the previous texture in place and is only logged.
		/// </summary>
		private void renderTexture(GraphicsDevice device)
		{
			Texture2D tex = null;
			try
			{
				if(device == null)
				{ GraphicsDeviceControl.LOGGING.Warn("GraphicsDevice has to be not null!"); texture?.Dispose(); texture = null; return;}
				if(device.IsDisposed)
				{ GraphicsDeviceControl.LOGGING.Warn("GraphicsDevice IsDisposed!"); texture?.Dispose(); texture = null; return;}
				if(Matrix == null && DisplayBitmap == null) { texture?.Dispose(); texture = null; return;}
				if(Matrix != null)
				{
					// The array is indexed [row, col], so a 2x3 matrix gives a texture 3 wide and
					// 2 high, filled row by row: element [1,2] lands at index 1*3+2 = 5.
					int height = Matrix.GetLength(0);
					int width = Matrix.GetLength(1);
					int currentIndex = 0;
					XNAColor[] colors = new XNAColor[height * width];
					for(int row = 0; row < height; row++)
					{
						for(int col = 0; col < width; col++)
						{
							colors[currentIndex] = LumosLIB.Tools.ColorTools.ToXnaColor(Matrix[row, col]);
							currentIndex++;
						}
					}
					tex = new Texture2D(device, width, height);
					tex.SetData(colors);
				}
				// DisplayBitmap wurde als Quelle ausgew√§hlt
				else if(DisplayBitmap != null)
				{
					int width = DisplayBitmap.Width;
					int height = DisplayBitmap.Height;
					int currentIndex = 0;
					XNAColor[] colors = new XNAColor[width * height];
					using(LumosLIB.Tools.FastBitmap<XNAColor> fb = new LumosLIB.Tools.FastBitmap<XNAColor>(DisplayBitmap, (a,r,g,b) => new XNAColor(r,g,b,a), true))
					{
						for(int r = 0; r < height; r++)
						{
							for(int c = 0; c < width; c++)
							{
								colors[currentIndex] = fb.GetPixel(c,r);
								currentIndex++;
							}
						}
					}
					tex = new Texture2D(device, width, height);
					tex.SetData(colors);
				}
				if(tex != null)
				{
					texture?.Dispose();
					texture = tex;
				}
			}
			catch(Exception e)
			{
				GraphicsDeviceControl.LOGGING.Warn("",e);
			}
		}
		
		protected virtual Texture2D OnGetTexture( GraphicsDevice device)
		{
			if(device != _device || this.reRenderTexture)
			{
				this.reRenderTexture = false;
				_device = device;
				if(_device?.IsDisposed == false)
					this.renderTexture(device);
			}
			// Returns null rather than a disposed texture, so the caller falls back to the empty
			// one.
			return (_device?.IsDisposed ?? true) || texture == null || texture.IsDisposed ? null : texture;
		}
	}
}
