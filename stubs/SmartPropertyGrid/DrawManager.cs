// Stand-in for VisualHint SmartPropertyGrid: the draw managers through which the grid and its
// in-place controls paint the parts a theme may restyle (plus/minus glyphs, labels, buttons).
using System.Drawing;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
	public abstract class CustomDrawManager
	{
		public abstract Color GetButtonTextColor();
		public abstract void DrawButton(Graphics graphics, Control control, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, PropertyValue.DrawValueIn drawValueIn);
		public abstract void DrawDropDownButton(Graphics graphics, Control control, bool drawDown, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, PropertyValue.DrawValueIn drawValueIn);
		public abstract void DrawPlusMinusSign(Graphics graphics, Control control, Rectangle itemRect, PropertyEnumerator propEnum);
		public abstract void DrawPropertyLabelText(Graphics graphics, Rectangle labelColumnRect, Rectangle strRect, Color textColor, PropertyVisibleDeepEnumerator enumSelf);
	}

	/// <summary>Plain Windows Forms look.</summary>
	public class DotnetDrawManager : CustomDrawManager
	{
		public override Color GetButtonTextColor()
		{
			return SystemColors.ControlText;
		}

		public override void DrawButton(Graphics graphics, Control control, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, PropertyValue.DrawValueIn drawValueIn)
		{
			ControlPaint.DrawButton(graphics, buttonRect, drawPressed ? ButtonState.Pushed : ButtonState.Normal);
		}

		public override void DrawDropDownButton(Graphics graphics, Control control, bool drawDown, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, PropertyValue.DrawValueIn drawValueIn)
		{
			ControlPaint.DrawComboButton(graphics, buttonRect, drawPressed ? ButtonState.Pushed : ButtonState.Normal);
		}

		public override void DrawPlusMinusSign(Graphics graphics, Control control, Rectangle itemRect, PropertyEnumerator propEnum)
		{
			Rectangle box = PropertyGrid.PlusMinusRect(itemRect, propEnum.Depth);
			graphics.FillRectangle(SystemBrushes.Window, box);
			graphics.DrawRectangle(SystemPens.ControlDark, box);
			int midY = box.Y + box.Height / 2, midX = box.X + box.Width / 2;
			graphics.DrawLine(SystemPens.ControlText, box.X + 2, midY, box.Right - 2, midY);
			if (!propEnum.Property.Expanded)
				graphics.DrawLine(SystemPens.ControlText, midX, box.Y + 2, midX, box.Bottom - 2);
		}

		public override void DrawPropertyLabelText(Graphics graphics, Rectangle labelColumnRect, Rectangle strRect, Color textColor, PropertyVisibleDeepEnumerator enumSelf)
		{
			Property p = enumSelf.Property;
			Font font = p.IsCategory ? new Font(enumSelf.Grid.Font, FontStyle.Bold) : enumSelf.Grid.Font;
			strRect.Intersect(labelColumnRect);
			TextRenderer.DrawText(graphics, p.DisplayName, font, strRect, textColor,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}
	}
}
