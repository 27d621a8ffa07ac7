using System.Windows.Forms;

namespace LumosControls.Controls.ToolStrip
{
	/// <summary>The themed tool strip.</summary>
	public class LumosToolStrip : System.Windows.Forms.ToolStrip
	{
	}
}
