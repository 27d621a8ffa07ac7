/*
 * Swatch control that paints itself: PreviewColor fills the area inset by one pixel, inside a
 * one-pixel ControlDark frame.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>A small framed swatch showing <see cref="PreviewColor"/>.</summary>
	public class ColorPreview : Control
	{
		private Color previewColor = Color.White;

		public ColorPreview()
		{
			// Double buffering with all painting in WM_PAINT avoids flicker, and ResizeRedraw
			// repaints after every resize.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public Color PreviewColor
		{
			get { return previewColor; }
			set { previewColor = value; Invalidate(); }
		}

		public override bool AutoSize { get; set; }

		protected override void OnPaint(PaintEventArgs e)
		{
			using (var brush = new SolidBrush(previewColor))
				e.Graphics.FillRectangle(brush, 1, 1, Width - 2, Height - 2);
			// The frame's size is cut by one pixel because DrawRectangle also covers its right and
			// bottom edge.
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
		}
	}
}
