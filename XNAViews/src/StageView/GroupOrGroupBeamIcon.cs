/*
 * Defines group icons that can show an image and may own beam icons. The shared base feeds only
 * the image shader, and only in image display mode. GroupIcon holds child beams in SlaveBeams.
 * Each GroupBeamIcon borrows its colours, position and number from its master.
 */
using System;
using System.Drawing;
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
	/// Description of GroupOrGroupBeamIcon.
	/// </summary>
	public class GroupOrGroupBeamIcon : AbstractIconBase
	{
		protected GroupOrGroupBeamIcon( string ID, WFPoint Location, string Name) : base(ID)
		{
			this.Location = Location;
			this.Name = Name;
		}
		
		/// <summary>
		/// Unlike the matrix icon, this does not defer to the base: any other effect or display
		/// mode returns null. DrawDeviceImage tells the shader whether a texture is present. The
		/// dark red colour and the 0.05 size are passed as the no-icon parameters.
		/// </summary>
		public override Effect OnGetIconEffect(Effect effect)
		{
			if(effect.Name.Equals(ShaderConstNames.ICON_IMAGE_NAME) && DisplayType == EDeviceIconDisplayType.Image)
			{
				effect.Parameters["NoIconFoundColor"].SetValue(XNAColor.DarkRed.ToVector4());
				effect.Parameters["NoIconPixelSize"].SetValue(0.05f);
				var img = ImageTexture;
				effect.Parameters["deviceImage"].SetValue(img);
				effect.Parameters["DrawDeviceImage"].SetValue(img != null);
				img = null;
				return effect;
			}
			return null;
		}
	}
	
	/// <summary>
	/// Description of GroupIcon.
	/// </summary>
	public class GroupIcon : GroupOrGroupBeamIcon, IMasterBeam
	{
		public GroupIcon( string ID, WFPoint Location, string Name) : base(ID, Location, Name)
		{
			// Starts empty; each beam is placed by its order in this collection.
			SlaveBeams = new System.Collections.ObjectModel.Collection<ISlaveBeam>();
		}
		
		public System.Collections.ObjectModel.Collection<ISlaveBeam> SlaveBeams { get; protected set;}
		
		#region implement IMasterBeam
		
		public bool SlavesVisible { get; set;}
		#endregion
	}
	
	/// <summary>
	/// Description of GroupBeamIcon.
	/// </summary>
	public class GroupBeamIcon : GroupOrGroupBeamIcon, ISlaveBeam
	{
		public GroupBeamIcon( string ID, WFPoint Location, string Name) : base(ID, Location, Name)
		{
			
		}		
		#region implement ISlaveBeam
		
		public IMasterBeam MasterBeam { get; set;}
		
		public override XNAColor IconBackColor { get { return ((AbstractIconBase)MasterBeam).IconBackColor;}}
		
		public override XNAColor IconBackColorSelected { get { return ((AbstractIconBase)MasterBeam).IconBackColorSelected;}}
		
		public override bool RefreshBounds { get { return ((AbstractIconBase)MasterBeam).RefreshBounds;}}
		
		/// <summary>
		/// The constructor accepts a location, but this getter ignores any stored value and derives
		/// the position from the master.
		/// </summary>
		public override System.Drawing.PointF Location {
			get {
				if(MasterBeam == null) { return (System.Drawing.PointF)System.Drawing.Point.Empty; }
				System.Drawing.PointF leftTop = MasterBeam.Location;
				float offsetY = MasterBeam.TextNameBounds.Bottom;
				float textOffset = MasterBeam.TextNameBounds.Top - MasterBeam.Bounds.Bottom;
				int index = MasterBeam.SlaveBeams.IndexOf(this);
				int col = index % 4; //offsetX
				int row = index / 4; //offsetY
				return new System.Drawing.PointF(leftTop.X + (col * Size.Width), offsetY + textOffset + (row * Size.Height));
			}
		}			
		
		public string BeamNumber { get; set;}
			
		/// <summary>
		/// Without a master the number is empty; setting it always throws.
		/// </summary>
		public override string Number {
			get {
				return MasterBeam != null ? MasterBeam.Number + "." + BeamNumber : string.Empty;
			}
			set {
				throw new NotSupportedException();
			}
		}
		
		#endregion
	}
}
