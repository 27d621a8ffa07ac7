using System.Windows.Forms;

namespace LumosControls.Controls.ToolStrip
{
	/// <summary>The themed status strip.</summary>
	public class LumosStatusStrip : StatusStrip
	{
	}
}
