/*
 * Describes one small status marker drawn over a device icon: its kind, texture key, optional
 * source image, intensity, colour, placement, size and rotation. Every constructor funnels into
 * the XNA-typed one, converting WinForms colours, points and sizes on the way. The texture is
 * registered with TextureManager on first request.
 */
using System.Drawing;
using LumosLIB.Tools;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector4 = Microsoft.Xna.Framework.Vector4;
using XNAColor = Microsoft.Xna.Framework.Color;
using WFColor = System.Drawing.Color;
using WFPoint = System.Drawing.Point;
using WFRectangle = System.Drawing.Rectangle;
using WFSize = System.Drawing.Size;

namespace org.symefen.lumos.XNAViews.StageView
{
	/// <summary>
	/// Description of StatusOverlayIcon.
	/// </summary>
	public class StatusOverlayIcon
	{
		/// <summary>
		/// Edge length the type-based constructor gives every status kind.
		/// </summary>
		private const float SIZE = 12;
		
		public enum StatusIconType
		{
			Disabled,
			Warning,
			Reset,
			StartLamp,
			EraseLamp,
			UNKNOWN
		}
		
		public StatusIconType IconType { get; private set;}
		public string Texture { get; private set;}
		public float Intensity { get; private set;}
		public Vector4 Color { get; private set;}
		public Vector2 Position { get; private set;}
		public Vector2 Size { get; private set;}
		public float Rotation { get; private set;}
		public Image Image { get; private set;}
		
		#region Constructors
		
		public StatusOverlayIcon(StatusIconType iconType, string texture, Image image, float intensity, Vector4 color, Vector2 position, Vector2 size, float rotation)
		{
			IconType = iconType;
			Texture = texture;
			Image = image;
			Intensity = intensity;
			Color = color;
			Position = position;
			Size = size;
			Rotation = rotation;
		}

		/// <summary>
		/// Converts WinForms values into XNA vectors, keeping alpha.
		/// </summary>
		public StatusOverlayIcon(StatusIconType iconType, string texture, Image image, float intensity, WFColor color, PointF position, SizeF size, float rotation)
			: this(iconType, texture, image, intensity, new XNAColor(color.R, color.G, color.B, color.A).ToVector4(), new Vector2(position.X, position.Y), new Vector2(size.Width, size.Height), rotation)
		{
		
		}
		
		public StatusOverlayIcon(StatusIconType iconType, string texture, Image image, PointF position, SizeF size, float rotation)
			: this(iconType, texture, image, 1f, WFColor.White, position, size, rotation)
		{
		
		}
		
		public StatusOverlayIcon(StatusIconType iconType, string texture, Image image, Vector2 position, Vector2 size, float rotation)
			: this(iconType, texture, image, 1f, XNAColor.White.ToVector4(), position, size, rotation)
		{
		
		}		
		
		/// <summary>
		/// Overwrites the chained position and size by kind, always 12 by 12. Disabled goes to
		/// (-0.5, 0.5), Warning to (0.5, -0.5), and Reset, StartLamp, EraseLamp and any other kind
		/// to (-0.5, -0.5).
		/// </summary>
		public StatusOverlayIcon(StatusIconType iconType, string texture, Image image) : this(iconType, texture, image, 1f, WFColor.White, System.Drawing.PointF.Empty, System.Drawing.SizeF.Empty, 0f)
		{
			switch(iconType)
			{
				case StatusIconType.Disabled:
					Position = new Vector2(-0.5f,0.5f);
					Size = Vector2.One * SIZE;
					break;
				case StatusIconType.Reset:
				case StatusIconType.StartLamp:
				case StatusIconType.EraseLamp:
					Position = new Vector2(-0.5f,-0.5f);
					Size = Vector2.One * SIZE;
					break;
				case StatusIconType.Warning:
					Position = new Vector2(0.5f,-0.5f);
					Size = Vector2.One * SIZE;
					break;
				case StatusIconType.UNKNOWN:
				default:
					Position = new Vector2(-0.5f,-0.5f);
					Size = Vector2.One * SIZE;
					break;
			}
		}
		
		#endregion
		
		/// <summary>
		/// Divides per component: a 48x24 parent over a 12x12 icon gives (4, 2). A zero Size, which
		/// the SizeF constructors can leave, yields infinity or NaN rather than an exception.
		/// </summary>
		public Vector2 GetScalefactor(Vector2 parentSize)
		{
			return (parentSize / Size);
		}
		
		/// <summary>
		/// Registers Image under the Texture key only when the key is missing and an image exists.
		/// Otherwise an empty texture is returned instead of null.
		/// </summary>
		public Microsoft.Xna.Framework.Graphics.Texture2D GetTexture(Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice)
		{
			var TM = TextureManager.getInstance();
			if(!TM.HasTexture(graphicsDevice, Texture, true) && Image != null)
				TM.AddTexture(graphicsDevice, Texture, Image);
			if(TM.HasTexture(graphicsDevice, Texture, true))
				return TM.GetTexture(graphicsDevice, Texture);
			else
				return TM.GetEmpty(graphicsDevice);
		}
	}
}
