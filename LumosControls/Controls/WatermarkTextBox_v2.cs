using System;
using System.Drawing;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>When a <see cref="WatermarkTextBox_v2"/> hides its watermark (it is always hidden while the box holds text).</summary>
	public enum EShowWatermark
	{
		/// <summary>Hidden only by text: shown while the box is empty, focused or not.</summary>
		Never,
		/// <summary>Hidden as soon as the box has the focus or holds text.</summary>
		FocusedOrNotEmpty
	}

	/// <summary>A text box that shows a grey hint (the watermark) while it holds no text.</summary>
	public class WatermarkTextBox_v2 : LumosTextBox_v2
	{
		private const int WM_PAINT = 0x000F;
		private string watermark = string.Empty;
		private EShowWatermark watermarkStyle = EShowWatermark.FocusedOrNotEmpty;
		private Color watermarkColor = Color.Gray;

		public string Watermark
		{
			get { return watermark; }
			set { watermark = value ?? string.Empty; Invalidate(); }
		}

		public EShowWatermark WatermarkStyle
		{
			get { return watermarkStyle; }
			set { watermarkStyle = value; Invalidate(); }
		}

		public Color WatermarkColor
		{
			get { return watermarkColor; }
			set { watermarkColor = value; Invalidate(); }
		}

		/// <summary>True while the watermark is drawn instead of text.</summary>
		public bool ShowsWatermark
		{
			get
			{
				if (TextLength > 0 || watermark.Length == 0)
					return false;
				return watermarkStyle == EShowWatermark.Never || !Focused;
			}
		}

		protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
		protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
		protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if (m.Msg == WM_PAINT && ShowsWatermark) {
				using (var g = CreateGraphics())
					TextRenderer.DrawText(g, watermark, Font, ClientRectangle, watermarkColor, BackColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
			}
		}
	}
}
