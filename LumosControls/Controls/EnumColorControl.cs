using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.Controls
{
	/// <summary>The colour chosen in an <see cref="EnumColorControl"/>.</summary>
	public class EnumColorEventArgs : EventArgs
	{
		public EnumColorEventArgs(EnumColor color)
		{
			Color = color;
		}

		public EnumColor Color { get; private set; }
	}

	/// <summary>
	/// A palette of named colours: one button per colour, in the colour itself, named by its tool
	/// tip. Pressing a button raises <see cref="ColorPressed"/> with that colour.
	/// </summary>
	public class EnumColorControl : FlowLayoutPanel
	{
		private readonly ToolTip toolTip = new ToolTip();

		public EnumColorControl()
		{
			AutoScroll = true;
			ButtonSize = new Size(32, 32);
		}

		public event EventHandler<EnumColorEventArgs> ColorPressed;

		public Size ButtonSize { get; set; }

		/// <summary>Replaces the buttons by one per colour, in the given order.</summary>
		public void LoadColors(IEnumerable<EnumColor> colors)
		{
			SuspendLayout();
			foreach (Control old in Controls)
				old.Dispose();
			Controls.Clear();
			if (colors != null)
				foreach (var color in colors) {
					if (color == null)
						continue;
					var button = new Button {
						Size = ButtonSize,
						BackColor = color.ColorColor,
						FlatStyle = FlatStyle.Flat,
						Margin = new Padding(2),
						Tag = color,
						UseVisualStyleBackColor = false
					};
					button.Click += Button_Click;
					toolTip.SetToolTip(button, color.ToString());
					Controls.Add(button);
				}
			ResumeLayout(true);
		}

		private void Button_Click(object sender, EventArgs e)
		{
			var color = (sender as Control)?.Tag as EnumColor;
			if (color != null)
				ColorPressed?.Invoke(this, new EnumColorEventArgs(color));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
