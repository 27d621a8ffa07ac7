using System;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Theme;

namespace LumosControls.Controls.ToolStrip
{
	/// <summary>A track bar hosted in a tool strip (menus, drop-downs).</summary>
	public class LumosToolStripTrackBar : ToolStripControlHost, IVisualToolTipComponent
	{
		public LumosToolStripTrackBar() : this(string.Empty)
		{
		}

		public LumosToolStripTrackBar(string name) : base(new LumosTrackBar { TickStyle = TickStyle.None, Maximum = 100 }) // a percent, as LumosTools.RuleOfThree takes it
		{
			Name = name;
			TrackBar.ValueChanged += (s, e) => ValueChanged?.Invoke(this, e);
			// The item's mouse events come from its track bar. ToolStripItem.OnMouseDown/Up raise the item's events
			// under Mono, whose host passes no mouse event on; .NET's host raises them itself and its On... raise none.
			TrackBar.MouseDown += (s, e) => OnMouseDown(e);
			TrackBar.MouseUp += (s, e) => OnMouseUp(e);
		}

		public TrackBar TrackBar { get { return (TrackBar)Control; } }

		public int Value { get { return TrackBar.Value; } set { TrackBar.Value = value; } }
		public int Minimum { get { return TrackBar.Minimum; } set { TrackBar.Minimum = value; } }
		public int Maximum { get { return TrackBar.Maximum; } set { TrackBar.Maximum = value; } }

		private string toolTipTitle, toolTipHelpURL;
		private Image toolTipImage;

		public string ToolTipTitle { get { return toolTipTitle; } set { toolTipTitle = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public string ToolTipHelpURL { get { return toolTipHelpURL; } set { toolTipHelpURL = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public Image ToolTipImage { get { return toolTipImage; } set { toolTipImage = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }

		public event EventHandler ToolTipContentChanged;

		public event EventHandler ValueChanged;
	}
}
