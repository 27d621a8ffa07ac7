/*
 * Grid cell that stores a Color instead of text and paints itself as a solid swatch inside a
 * one-pixel border; Paint ignores the value passed in and draws from the Color property.
 */
using System.Drawing;

namespace Lumos.GUI.src.Controls.DataGrid
{
	public class DataGridViewColorCell : System.Windows.Forms.DataGridViewTextBoxCell
	{
		public Color Color { get; set; }

		public DataGridViewColorCell()
		{
		}

		/// <summary>
		/// Only Color values are stored; anything else, including null, leaves Color unchanged and
		/// returns false.
		/// </summary>
		protected override bool SetValue( int rowIndex, object value )
		{
			if(value is Color)
			{
				Color = (Color)value;
				return true;
			}
			else
				return false;
		}

		protected override object GetValue( int rowIndex )
		{
			return Color;
		}

		protected override void Paint( System.Drawing.Graphics graphics, System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex, System.Windows.Forms.DataGridViewElementStates cellState, object value, object formattedValue, string errorText, System.Windows.Forms.DataGridViewCellStyle cellStyle, System.Windows.Forms.DataGridViewAdvancedBorderStyle advancedBorderStyle, System.Windows.Forms.DataGridViewPaintParts paintParts )
		{
			Rectangle bounds = cellBounds;
			// The fill is one pixel smaller each way so the border drawn next stays visible; for
			// example, a 50x20 cell is filled 49x19.
			bounds.Height--;
			bounds.Width--;

			using(SolidBrush cellBackground = new SolidBrush(Color))
				graphics.FillRectangle(cellBackground, bounds);

			bounds = cellBounds;
			// The border is shifted one pixel up and left. Its colour comes from the selected
			// theme and falls back to the grid's GridColor when there is no theme manager or no
			// selected theme.
			bounds.X--; bounds.Y--;
			using(Pen gridLine = new Pen(Lumos.GUI.Themes.ThemeManager.getInstance()?.SelectedTheme?.DataGridViewBorderColor ?? DataGridView.GridColor))
				graphics.DrawRectangle(gridLine, bounds);
		}

		public override string ToString()
		{
			return base.ToString().Replace( "DataGridViewTextBoxCell", "DataGridViewColorCell" );
		}
	}
}
