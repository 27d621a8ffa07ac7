using System.Windows.Forms;

namespace LumosControls.Controls.ToolStrip
{
	/// <summary>The themed menu strip.</summary>
	public class LumosMenuStrip : MenuStrip
	{
	}
}
