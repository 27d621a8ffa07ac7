using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Color = Microsoft.Xna.Framework.Color;

namespace org.symefen.lumos.XNAViews.StageView {
	public interface IIcon {
		// Properties
		GraphicsDevice GraphicsDevice { get; }
		StageView ParentStageView { get; }
		SpriteFont Font { get; }
		string Name { get; }
		string ID { get; }
		string SelectionID { get; }
		string Number { get; }
		PointF Location { get; set; }
		Size Size { get; set; }
		RectangleF Bounds { get; }
		RectangleF SurroundingBounds { get; }
		RectangleF TextNameBounds { get; }
		Vector2 TextNamePosition { get; }
		RectangleF TextIdBounds { get; }
		Vector2 TextIdPosition { get; }
		RectangleF TextSelectionIdBounds { get; }
		Vector2 TextSelectionIdPosition { get; }
		Color BackgroundColor { get; }
		bool Selected { get; }
		bool RelatedSelected { get; }

		// Methods
		/// <summary>
		/// set the selection status
		/// </summary>
		/// <param name="select">if true, set as selected, false deselects the icon</param>
		void Select(bool select);
		void Invalidate(bool iconsOnly = false);
		/// <summary>
		/// checks if point is in the bounds of the icon
		/// </summary>
		/// <param name="X">x-coordinate for point</param>
		/// <param name="Y">y-coordinate for point</param>
		/// <param name="ShowName">true if the name of the icon is seen as part of the icon, else false</param>
		/// <returns>true if within the bounds of the icon, else false</returns>
		bool Contains(float X, float Y, bool ShowName = false);
		/// <summary>
		/// checks if a rectangle of the size of the icon intersects with the rectangle
		/// </summary>
		/// <param name="rect">rectangle to check if it intersects with the icon</param>
		/// <param name="ShowName">true if the name of the icon is seen as part of the icon, else false</param>
		/// <returns>true if it intersects with the icon, else false</returns>
		bool Intersects(RectangleF rect, bool ShowName = false);
		/// <summary>
		/// returny a copy of the bounds of the icon
		/// </summary>
		RectangleF GetBounds();
	}
}
