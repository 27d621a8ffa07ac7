using System;
using System.Drawing;

namespace LumosControls.Theme
{
	/// <summary>A component that supplies the content of its own rich tool tip.</summary>
	public interface IVisualToolTipComponent
	{
		string ToolTipTitle { get; set; }
		string ToolTipText { get; set; }
		string ToolTipHelpURL { get; set; }
		Image ToolTipImage { get; set; }
		event EventHandler ToolTipContentChanged;
	}
}
